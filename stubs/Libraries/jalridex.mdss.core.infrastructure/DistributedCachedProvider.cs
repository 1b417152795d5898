// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Read-through cache over the shared distributed cache (Redis): a hit is served from the cache
/// (JSON under "{T's name}:{id}"), a miss calls <see cref="Load"/> and stores what it finds for
/// <see cref="EntryLifetime"/>. Unknown ids are not cached. A cache failure falls back to
/// <see cref="Load"/>, so the cache never fails a read.
/// </summary>
public abstract class DistributedCachedProvider<T>(IDistributedCache cache, ILogger logger) : ICachedProvider<T>
    where T : class
{
    /// <summary>
    /// How long an entry lives; writers that change the entity should also call InvalidateEntry.
    /// </summary>
    protected virtual TimeSpan EntryLifetime => TimeSpan.FromMinutes(5);

    public static string CacheKey(string id) => $"{typeof(T).Name}:{id}";

    /// <summary>
    /// Reads the entity from its source of truth; null when it does not exist.
    /// </summary>
    protected abstract Task<T?> Load(string id, CancellationToken cancellationToken);

    public async Task<T?> GetById(string id, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        var key = CacheKey(id);
        try
        {
            var cached = await cache.GetStringAsync(key, cancellationToken);
            if (cached is not null)
            {
                return JsonSerializer.Deserialize<T>(cached);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Reading {Key} from the cache failed; loading it", key);
        }

        var value = await Load(id, cancellationToken);
        if (value is null)
        {
            return null;
        }

        try
        {
            await cache.SetStringAsync(key, JsonSerializer.Serialize(value),
                new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = EntryLifetime },
                cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Storing {Key} in the cache failed", key);
        }

        return value;
    }

    /// <summary>
    /// Drops the cached entry; true when the cache answered (whether or not an entry existed).
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken = default)
    {
        var key = CacheKey(id);
        try
        {
            await cache.RemoveAsync(key, cancellationToken);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Removing {Key} from the cache failed", key);
            return false;
        }
    }
}
