// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A cached provider whose entries can be dropped when the entity changes.
/// </summary>
public interface ICachedProvider<T> : IReadCachedProvider<T> where T : class
{
    /// <summary>
    /// Drops the cached entry of the id; true when the cache answered.
    /// </summary>
    Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken = default);
}
