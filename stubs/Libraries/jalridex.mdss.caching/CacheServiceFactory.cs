// Stand-in for the maker's caching library (jalridex.mdss.caching): the factory on StackExchange.Redis.
using StackExchange.Redis;

namespace jalridex.mdss.caching;

/// <summary>
/// ICacheServiceFactory on one Redis connection.
/// </summary>
public sealed class CacheServiceFactory(IConnectionMultiplexer connection) : ICacheServiceFactory
{
    public ICacheHashService GetHashService() => new RedisCacheHashService(connection);
}
