// Stand-in for the maker's caching library (jalridex.mdss.caching): hash operations on the shared Redis cache.
namespace jalridex.mdss.caching;

/// <summary>
/// Operations on Redis hashes (a key holding field/value pairs).
/// </summary>
public interface ICacheHashService
{
    /// <summary>
    /// The field names of the hash stored at key (none when the key does not exist).
    /// </summary>
    IAsyncEnumerable<string> GetKeysByPattern(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// The value of one field, or default when the field does not exist. String values are returned
    /// as stored; other types are read from JSON.
    /// </summary>
    Task<T?> HashGet<T>(string key, string field, CancellationToken cancellationToken = default);
}
