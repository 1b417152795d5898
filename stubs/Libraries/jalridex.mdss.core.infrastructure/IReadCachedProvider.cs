// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Read access by id to entities held by another service, answered from a cache when possible.
/// </summary>
public interface IReadCachedProvider<T> where T : class
{
    Task<T?> GetById(string id, CancellationToken cancellationToken = default);
}
