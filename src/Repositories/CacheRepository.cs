/*
 * Stores values as JSON in the distributed cache and keeps a cached index per user that lists the
 * keys written for that user, so they can be re-expired or deleted together. SetValue, GetValue
 * and RemoveEntry wrap the cache calls, and each logs any failure with its key and rethrows it.
 * SetCacheKey adds a key to the index, UpdateCacheEntriesExpirationOptions rewrites each listed
 * entry with a new absolute expiry, DeleteCacheEntries removes them, and GetCacheExpirationOptions
 * takes the expiry from the user's auth token.
 */
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Repositories;

public class CacheRepository(
    ILogger<CacheRepository> logger,
    IDistributedCache cache,
    IAuthTokenRepository tokenProvider) : ICacheRepository
{
    private readonly ILogger<CacheRepository> _logger = logger;
    private readonly IDistributedCache _cache = cache;
    private readonly IAuthTokenRepository _tokenProvider = tokenProvider;
    /// <summary>
    /// Key of the per-user index entry; for user id 42 it formats to user:42:cacheKeys.
    /// </summary>
    private const string UserCacheKeysReferenceFormat = "user:{0}:cacheKeys";

    private static string GetUserCacheKeysReference(string userId) =>
        string.Format(UserCacheKeysReferenceFormat, userId);

    public async Task SetValue<T>(string key, T value, DistributedCacheEntryOptions expirationOptions, CancellationToken cancellationToken)
    {
        try
        {
            var jsonValue = JsonSerializer.Serialize(value);
            await _cache.SetStringAsync(key, jsonValue, expirationOptions, cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error setting cache value for key '{Key}'", key);
            throw;
        }
    }

    public async Task<T?> GetValue<T>(string key, CancellationToken cancellationToken)
    {
        try
        {
            // A null key returns the type's default without a cache call, and so does a missing
            // entry; a stored value that fails to deserialize is logged and rethrown.
            if (key is null) return default;
            var jsonValue = await _cache.GetStringAsync(key, cancellationToken);
            return jsonValue == null ? default : JsonSerializer.Deserialize<T>(jsonValue);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error getting cache value for key '{Key}'", key);
            throw;
        }
    }

    public async Task RemoveEntry(string key, CancellationToken cancellationToken)
    {
        try
        {
            await _cache.RemoveAsync(key, cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error removing cache value for key '{Key}'", key);
            throw;
        }
    }

    public async Task<DistributedCacheEntryOptions> GetCacheExpirationOptions(string userId, CancellationToken cancellationToken)
    {
        // If no token is found, AbsoluteExpiration stays null and the options set no absolute
        // expiry.
        var authTokenEntity = await _tokenProvider.GetTokenByUserId(userId, cancellationToken);
        var expirationOptions = new DistributedCacheEntryOptions
        {
            AbsoluteExpiration = authTokenEntity?.Expires,
        };

        return expirationOptions;
    }

    public async Task SetCacheKey(string userId, string newKey, DistributedCacheEntryOptions expirationOptions, CancellationToken cancellationToken)
    {
        var userCacheKeysReference = GetUserCacheKeysReference(userId);
        // A missing index starts as an empty list, which is then changed and written back, so the
        // index always carries the expiration options of the latest call.
        var cachedKeys = await GetValue<List<string>>(userCacheKeysReference, cancellationToken) ?? new List<string>();

        // Keeps the list free of duplicates: adding b to [a] gives [a, b], while adding a leaves
        // [a] and only rewrites it.
        if (!cachedKeys.Contains(newKey))
        {
            cachedKeys.Add(newKey);
        }

        await SetValue(userCacheKeysReference, cachedKeys, expirationOptions, cancellationToken);
    }

    public async Task UpdateCacheEntriesExpirationOptions(string userId, DateTime newExpirationTime, CancellationToken cancellationToken)
    {
        var keyName = GetUserCacheKeysReference(userId);
        var keysList = await GetValue<List<string>>(keyName, cancellationToken) ?? new List<string>();

        DistributedCacheEntryOptions newExpirationOptions = new()
        {
            AbsoluteExpiration = newExpirationTime
        };

        foreach (var key in keysList)
        {
            // Read as object, the value comes back as a JsonElement, which SetValue serializes to
            // the same JSON, so the entry is rewritten without knowing its type. Entries already
            // gone are skipped, but their keys stay in the index.
            var cacheValue = await GetValue<object>(key, cancellationToken);
            if (cacheValue is not null)
            {
                await SetValue(key, cacheValue, newExpirationOptions, cancellationToken);
            }
        }

        // The index is rewritten last with the same expiry, so it lives as long as the entries it
        // lists.
        await SetValue(keyName, keysList, newExpirationOptions, cancellationToken);
    }

    public async Task DeleteCacheEntries(string userId, CancellationToken cancellationToken)
    {
        var userCacheKeysReference = GetUserCacheKeysReference(userId);
        var cachedKeys = await GetValue<List<string>>(userCacheKeysReference, cancellationToken) ?? new List<string>();

        foreach (var cachedKey in cachedKeys)
        {
            await RemoveEntry(cachedKey, cancellationToken);
        }

        // The index is removed last: a failed removal above rethrows and leaves the index in
        // place, so a later call can still find the remaining keys.
        await RemoveEntry(userCacheKeysReference, cancellationToken);
    }
}
