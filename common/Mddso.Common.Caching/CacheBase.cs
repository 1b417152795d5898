using jalridex.mdss.caching;

namespace Mddso.Common.Caching;

/// <summary>
/// Base of a typed view on the shared Redis cache: keys are "{T's name}:{id}" and the hash
/// operations come from the caching library.
/// </summary>
public abstract class CacheBase<T>
{
    protected CacheBase(ICacheServiceFactory cacheServiceFactory)
    {
        Hash = cacheServiceFactory.GetHashService();
    }

    protected ICacheHashService Hash { get; }

    protected virtual string KeyPrefix => typeof(T).Name;

    protected string Key(string id) => $"{KeyPrefix}:{id}";
}
