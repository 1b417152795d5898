// Stand-in for the maker's caching library (jalridex.mdss.caching): hash operations on StackExchange.Redis.
using System.Runtime.CompilerServices;
using System.Text.Json;
using StackExchange.Redis;

namespace jalridex.mdss.caching;

/// <summary>
/// ICacheHashService on a Redis connection (HSCAN / HGET).
/// </summary>
public sealed class RedisCacheHashService(IConnectionMultiplexer connection) : ICacheHashService
{
    public async IAsyncEnumerable<string> GetKeysByPattern(string key,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var entry in connection.GetDatabase().HashScanAsync(key).WithCancellation(cancellationToken))
        {
            yield return entry.Name.ToString();
        }
    }

    public async Task<T?> HashGet<T>(string key, string field, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var value = await connection.GetDatabase().HashGetAsync(key, field);
        if (value.IsNull)
        {
            return default;
        }

        if (typeof(T) == typeof(string))
        {
            return (T)(object)value.ToString();
        }

        return JsonSerializer.Deserialize<T>(value.ToString());
    }
}
