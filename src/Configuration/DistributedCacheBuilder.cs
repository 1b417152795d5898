using Microsoft.Extensions.Caching.StackExchangeRedis;
using Jalridex.Mddso.Api.Helpers.Cache;

namespace Jalridex.Mddso.Api.Configuration;

public static class DistributedCacheBuilder
{
    public static IServiceCollection AddDistributedCache(this IServiceCollection services)
    {
        return services.AddStackExchangeRedisCache(options =>
            options.Configuration = CacheServerSettings.GetCacheConnectionString());
    }

    /// <summary>
    /// Builds a distributed cache for configuration time (during application configuration),
    /// when dependency injection may not be fully available.
    /// NOTE that this is mostly required by the AddAuth configurator.
    /// </summary>
    public static RedisCache BuildOneForConfigurationTime()
    {
        // The caller owns this instance, which sits outside dependency injection. Its connection
        // string comes from the same source as AddDistributedCache, so both reach the same server.
        var options = new RedisCacheOptions
        {
            Configuration = CacheServerSettings.GetCacheConnectionString()
        };
        var optionsAccessor = Microsoft.Extensions.Options.Options.Create(options);
        return new RedisCache(optionsAccessor);
    }
}
