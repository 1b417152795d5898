// Stand-in for the maker's caching library (jalridex.mdss.caching): DI registration.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using StackExchange.Redis;

namespace jalridex.mdss.caching;

/// <summary>
/// Registers ICacheServiceFactory and the Redis connection it uses (IConnectionMultiplexer, also
/// usable by others such as RedLock). The address is CACHE_SERVICE_URI if set, else
/// "CACHE_SERVICE_URL:CACHE_SERVICE_PORT" (defaults localhost and 6379).
/// </summary>
public static class CacheServiceCollectionExtensions
{
    public static IServiceCollection AddCacheServiceFactory(this IServiceCollection services)
    {
        services.TryAddSingleton<IConnectionMultiplexer>(_ => ConnectionMultiplexer.Connect(GetConfiguration()));
        services.TryAddSingleton<ICacheServiceFactory, CacheServiceFactory>();
        return services;
    }

    private static ConfigurationOptions GetConfiguration()
    {
        var uri = Environment.GetEnvironmentVariable("CACHE_SERVICE_URI");
        if (string.IsNullOrEmpty(uri))
        {
            var host = Environment.GetEnvironmentVariable("CACHE_SERVICE_URL") is { Length: > 0 } h ? h : "localhost";
            var port = Environment.GetEnvironmentVariable("CACHE_SERVICE_PORT") is { Length: > 0 } p ? p : "6379";
            uri = $"{host}:{port}";
        }

        var options = ConfigurationOptions.Parse(uri);
        // Keep retrying in the background instead of failing start-up while Redis is starting.
        options.AbortOnConnectFail = false;
        return options;
    }
}
