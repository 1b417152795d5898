/*
 * Keeps the highside settings in the common database: one global row (push behaviour, enabled
 * flag) found by a fixed singleton id, plus per-storage configurations that tie a highside storage
 * to a lowside storage name and protocol. Each method opens its own short-lived context from the
 * factory, so no tracked state is shared between calls, and the readers return detached entities.
 * Unique-index conflicts come back as null or false, through DbErrors, rather than as exceptions.
 * Configurations are invalidated in bulk by lowside name, and a lookup by that name prefers the
 * valid row, then the newest.
 */
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Classes;

/// <inheritdoc cref="IHighsideConfigService" />
public class HighsideConfigService(
    IDbContextFactory<CommonDbContext> contextFactory,
    IEventBusTenantProvider tenantProvider,
    ILogger<HighsideConfigService> logger) : IHighsideConfigService
{
    public async Task<GlobalHighsideConfiguration?> GetGlobalHighsideConfig(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The entity is untracked, so editing it changes nothing in the database until it is
        // passed to SetGlobalHighsideConfig; null means the global row was never stored.
        return await context.GlobalHighsideConfigurations.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == GlobalHighsideConfiguration.SingletonId, cancellationToken);
    }

    public async Task<bool> SetGlobalHighsideConfig(GlobalHighsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Only DbUpdateException is turned into false here; cancellation and other failures still
        // propagate to the caller.
        try
        {
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            // This query is tracked, unlike the readers, so the property changes below are saved
            // as an UPDATE of this row.
            var stored = await context.GlobalHighsideConfigurations
                .FirstOrDefaultAsync(c => c.Id == GlobalHighsideConfiguration.SingletonId, cancellationToken);
            if (stored == null)
            {
                // The first call inserts the singleton row, so the method works as an upsert; if
                // another caller inserted it in the meantime, the save raises DbUpdateException
                // and the method returns false.
                stored = new GlobalHighsideConfiguration { Id = GlobalHighsideConfiguration.SingletonId };
                context.GlobalHighsideConfigurations.Add(stored);
            }

            stored.PushBehaviour = configuration.PushBehaviour;
            stored.Enabled = configuration.Enabled;
            // The timestamp always comes from this host's UTC clock and is never taken from the
            // caller's object.
            stored.UpdatedAt = DateTime.UtcNow;
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }
        catch (DbUpdateException exception)
        {
            logger.LogError(exception, "Could not store the global highside configuration.");
            return false;
        }
    }

    public async Task<bool> DisableGlobalHighsideConfig(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // A single UPDATE runs in the database without loading the row; it never creates the row,
        // so when no global configuration exists zero rows change and the result is false.
        var changed = await context.GlobalHighsideConfigurations
            .Where(c => c.Id == GlobalHighsideConfiguration.SingletonId)
            .ExecuteUpdateAsync(s => s
                .SetProperty(c => c.Enabled, false)
                .SetProperty(c => c.UpdatedAt, DateTime.UtcNow), cancellationToken);
        return changed > 0;
    }

    public async Task<HighsideConfiguration?> CreateHighsideConfig(HighsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Only the listed fields are copied into a new entity, so the caller's object is neither
        // tracked nor changed. An empty id becomes a version 7 GUID, which the lowside-name lookup
        // relies on for newest-first order, and a null tenant falls back to the event bus tenant.
        var entity = new HighsideConfiguration
        {
            Id = string.IsNullOrEmpty(configuration.Id) ? Guid.CreateVersion7().ToString() : configuration.Id,
            StorageId = configuration.StorageId,
            StorageName = configuration.StorageName,
            LowsideStorageName = configuration.LowsideStorageName,
            LowsideProtocolType = configuration.LowsideProtocolType,
            Valid = configuration.Valid,
            TenantId = configuration.TenantId ?? tenantProvider.TenantId
        };

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.HighsideConfigurations.Add(entity);
        try
        {
            await context.SaveChangesAsync(cancellationToken);
            return entity;
        }
        catch (DbUpdateException exception) when (DbErrors.IsUniqueViolation(exception))
        {
            // Only a unique violation reaches this branch (duplicate storage id or duplicate id);
            // other DbUpdateExceptions propagate. Null tells the caller nothing was created.
            logger.LogWarning("A highside configuration for storage {StorageId} (or with id {Id}) already exists.",
                entity.StorageId, entity.Id);
            return null;
        }
    }

    public async Task<bool> UpdateHighsideConfig(HighsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var stored = await context.HighsideConfigurations.FirstOrDefaultAsync(c => c.Id == configuration.Id, cancellationToken);
        if (stored == null)
        {
            return false;
        }

        // The duplicate check runs only when the storage id changes and leaves this row out, so
        // saving a configuration with its own storage id passes.
        if (stored.StorageId != configuration.StorageId
            && await context.HighsideConfigurations.AnyAsync(c => c.StorageId == configuration.StorageId && c.Id != configuration.Id, cancellationToken))
        {
            logger.LogWarning("Storage {StorageId} already has another highside configuration.", configuration.StorageId);
            return false;
        }

        // The stored row is tracked, so these assignments are saved by SaveChangesAsync below.
        stored.StorageId = configuration.StorageId;
        stored.StorageName = configuration.StorageName;
        stored.LowsideStorageName = configuration.LowsideStorageName;
        stored.LowsideProtocolType = configuration.LowsideProtocolType;
        stored.Valid = configuration.Valid;
        stored.TenantId = configuration.TenantId;
        try
        {
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }
        catch (DbUpdateException exception) when (DbErrors.IsUniqueViolation(exception))
        {
            // This covers a race: another row may take the storage between the check above and
            // this save, and the unique index then rejects it.
            logger.LogWarning("Storage {StorageId} already has another highside configuration.", configuration.StorageId);
            return false;
        }
    }

    public async Task<bool> DeleteHighsideConfig(string configurationId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // One DELETE runs without loading the row; false means no row had that id.
        return await context.HighsideConfigurations.Where(c => c.Id == configurationId).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task<HighsideConfiguration?> GetHighsideConfigById(string configurationId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.HighsideConfigurations.AsNoTracking().FirstOrDefaultAsync(c => c.Id == configurationId, cancellationToken);
    }

    public async Task<HighsideConfiguration?> GetHighsideConfigByStorageId(string storageId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.HighsideConfigurations.AsNoTracking().FirstOrDefaultAsync(c => c.StorageId == storageId, cancellationToken);
    }

    public async Task<HighsideConfiguration?> GetHighsideConfigByLowsideStorageName(string lowsideStorageName, bool includeInvalid = false,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // By default only valid rows are searched; with includeInvalid, invalidated rows can be
        // returned as well.
        var query = context.HighsideConfigurations.AsNoTracking().Where(c => c.LowsideStorageName == lowsideStorageName);
        if (!includeInvalid)
        {
            query = query.Where(c => c.Valid);
        }

        // Several mappings can share a lowside name once older ones were invalidated: the valid one
        // wins, then the newest (ids are version 7 GUIDs, so they sort by creation time).
        return await query.OrderByDescending(c => c.Valid).ThenByDescending(c => c.Id).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<int> InvalidateHighsideConfigByLowsideStorageName(string lowsideStorageName, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Only rows that are still valid are updated, so the count is the number newly
        // invalidated; for example, a name with one valid and two invalid rows returns 1. The rows
        // keep their data and can still be read with includeInvalid.
        return await context.HighsideConfigurations
            .Where(c => c.LowsideStorageName == lowsideStorageName && c.Valid)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.Valid, false), cancellationToken);
    }

    public async Task<IEnumerable<HighsideConfiguration>> GetAllHighsideConfigs(bool includeInvalid = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.HighsideConfigurations.AsNoTracking();
        if (!includeInvalid)
        {
            query = query.Where(c => c.Valid);
        }

        // Ordering by id after the storage name keeps the order stable when names are equal.
        return await query.OrderBy(c => c.StorageName).ThenBy(c => c.Id).ToListAsync(cancellationToken);
    }
}
