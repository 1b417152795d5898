using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Data.Caching;

/// <summary>
/// Read-through cache of accounts: a hit is served from the distributed cache (Redis), a miss reads
/// the <c>accounts</c> table and stores the result for <see cref="EntryLifetime"/>. Unknown ids are
/// not cached. A cache failure falls back to the database, so the cache never fails a read.
/// </summary>
public sealed class AccountCachedProvider(
    IDbContextFactory<CommonDbContext> contextFactory,
    IDistributedCache cache,
    ILogger<AccountCachedProvider> logger) : ICachedProvider<AccountDto>
{
    /// <summary>
    /// How long an entry lives; writers that change an account should also call InvalidateEntry.
    /// </summary>
    public static readonly TimeSpan EntryLifetime = TimeSpan.FromMinutes(5);

    public static string CacheKey(string id) => $"{nameof(AccountDto)}:{id}";

    public async Task<AccountDto?> GetById(string id, CancellationToken cancellationToken = default)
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
                return JsonSerializer.Deserialize<AccountDto>(cached);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Reading account {AccountId} from the cache failed; reading the database", id);
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var account = await context.Accounts.AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        if (account is null)
        {
            return null;
        }

        var dto = ToDto(account);
        try
        {
            await cache.SetStringAsync(key, JsonSerializer.Serialize(dto),
                new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = EntryLifetime },
                cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Storing account {AccountId} in the cache failed", id);
        }

        return dto;
    }

    /// <summary>
    /// Drops the cached entry; true when the cache answered (whether or not an entry existed).
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken = default)
    {
        try
        {
            await cache.RemoveAsync(CacheKey(id), cancellationToken);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Removing account {AccountId} from the cache failed", id);
            return false;
        }
    }

    public static AccountDto ToDto(Account account) => new()
    {
        Id = account.Id,
        Name = account.Name,
        Description = account.Description,
        Credentials = account.Credentials,
        ProtocolType = account.ProtocolType,
        VendorType = account.VendorType,
        AutoDiscovery = account.AutoDiscovery,
        StorageIds = account.StorageIds,
        GroupId = account.GroupId
    };
}
