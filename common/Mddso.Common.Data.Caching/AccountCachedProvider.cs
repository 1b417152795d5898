/*
 * Serves accounts to the distributed-cache base class. Load reads one row from the accounts table
 * on a short-lived context, and ToDto copies it into the cached shape. An id with no row yields
 * null rather than an exception.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Data.Caching;

/// <summary>
/// Read-through cache of accounts (key "AccountDto:{id}" in the distributed cache); a miss reads the
/// <c>accounts</c> table that the accounts service writes.
/// </summary>
public sealed class AccountCachedProvider(
    IDbContextFactory<CommonDbContext> contextFactory,
    IDistributedCache cache,
    ILogger<AccountCachedProvider> logger) : DistributedCachedProvider<AccountDto>(cache, logger)
{
    /// <summary>
    /// Overrides the base class's loader; the id is matched exactly against the Id key, so it must
    /// already be in stored form.
    /// </summary>
    protected override async Task<AccountDto?> Load(string id, CancellationToken cancellationToken)
    {
        // A new context per call, disposed when the method returns, because the provider is
        // registered as a singleton and concurrent calls must not share one context.
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // AsNoTracking because the entity is only copied into a DTO and never saved.
        var account = await context.Accounts.AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        return account is null ? null : ToDto(account);
    }

    /// <summary>
    /// Copies each field by plain assignment, so reference-typed values such as StorageIds are
    /// shared with the entity, not cloned.
    /// </summary>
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
