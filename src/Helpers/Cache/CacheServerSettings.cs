/*
 * Builds the cache connection string. A non-blank cache URI is returned as is; otherwise host and
 * port are each taken from the configured value or, when that is blank, from the CACHE_SERVICE_URL
 * or CACHE_SERVICE_PORT environment variable.
 */
using System;

namespace Jalridex.Mddso.Api.Helpers.Cache;

public static class CacheServerSettings
{
    public static string GetCacheConnectionString()
    {
        if (!string.IsNullOrWhiteSpace(EnvironmentVariable.CacheUri))
        {
            return EnvironmentVariable.CacheUri;
        }

        var cacheServiceUrl = string.IsNullOrWhiteSpace(EnvironmentVariable.CacheUrl)
            ? Environment.GetEnvironmentVariable("CACHE_SERVICE_URL")
            : EnvironmentVariable.CacheUrl;

        var cacheServicePort = string.IsNullOrWhiteSpace(EnvironmentVariable.CachePort)
            ? Environment.GetEnvironmentVariable("CACHE_SERVICE_PORT")
            : EnvironmentVariable.CachePort;

        // A missing part interpolates as empty, so the result can be just "host:" or ":".
        return $"{cacheServiceUrl}:{cacheServicePort}";
    }
}
