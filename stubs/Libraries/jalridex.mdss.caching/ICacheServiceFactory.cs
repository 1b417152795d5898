// Stand-in for the maker's caching library (jalridex.mdss.caching): access to the shared Redis cache.
namespace jalridex.mdss.caching;

/// <summary>
/// Hands out the services that work on the shared Redis cache.
/// </summary>
public interface ICacheServiceFactory
{
    ICacheHashService GetHashService();
}
