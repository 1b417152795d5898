/*
 * Keeps the lowside settings in the common database: one global row (highside address,
 * authorization token, enabled flag) found by a fixed singleton id, plus per-storage
 * configurations with protocol and validity. The token is encrypted to base64 with an AES instance
 * from the factory before it is saved, and Decrypt turns it back into text when the global row is
 * read; an empty token is stored as an empty string without being encrypted. Each method opens its
 * own short-lived context, and unique-index conflicts come back as null or false rather than as
 * exceptions.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Classes;

/// <inheritdoc cref="ILowsideConfigService" />
/// <remarks>
/// The authorization token is encrypted with the database key (<see cref="IManagedAesFactory"/>)
/// before it is stored and decrypted when read.
/// </remarks>
public class LowsideConfigService(
    IDbContextFactory<CommonDbContext> contextFactory,
    IManagedAesFactory aesFactory,
    IEventBusTenantProvider tenantProvider,
    ILogger<LowsideConfigService> logger) : ILowsideConfigService
{
    public async Task<GlobalLowsideConfiguration?> GetGlobalLowsideConfig(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var stored = await context.GlobalLowsideConfigurations.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == GlobalLowsideConfiguration.SingletonId, cancellationToken);
        if (stored == null)
        {
            return null;
        }

        // The entity is untracked, so putting the plain token on it changes only the returned
        // object and never the stored row.
        stored.AuthorizationToken = Decrypt(stored.AuthorizationToken);
        return stored;
    }

    public async Task<bool> SetGlobalLowsideConfig(GlobalLowsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // The try also covers encryption: an InvalidOperationException from there or from EF is
        // logged and returned as false, the same as a DbUpdateException.
        try
        {
            // Encryption happens before the context is opened. Null or empty becomes an empty
            // string, which Decrypt maps back to empty, so an unset token reads back as "" and no
            // encrypted value is stored for it.
            var encryptedToken = string.IsNullOrEmpty(configuration.AuthorizationToken)
                ? string.Empty
                : aesFactory.CreateManagedAes().EncryptUtf8ToBase64(configuration.AuthorizationToken);

            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            var stored = await context.GlobalLowsideConfigurations
                .FirstOrDefaultAsync(c => c.Id == GlobalLowsideConfiguration.SingletonId, cancellationToken);
            if (stored == null)
            {
                // The first call inserts the singleton row, so the method works as an upsert.
                stored = new GlobalLowsideConfiguration { Id = GlobalLowsideConfiguration.SingletonId };
                context.GlobalLowsideConfigurations.Add(stored);
            }

            stored.HighsideAddress = configuration.HighsideAddress;
            // The token is replaced on every call, so a configuration saved with an empty token
            // clears the stored one.
            stored.AuthorizationToken = encryptedToken;
            stored.Enabled = configuration.Enabled;
            stored.UpdatedAt = DateTime.UtcNow;
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }
        catch (Exception exception) when (exception is DbUpdateException or InvalidOperationException)
        {
            logger.LogError(exception, "Could not store the global lowside configuration.");
            return false;
        }
    }

    public async Task<bool> DisableGlobalLowsideConfig(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // A single UPDATE runs without loading the row; it never creates one, so when no global
        // configuration exists the result is false.
        var changed = await context.GlobalLowsideConfigurations
            .Where(c => c.Id == GlobalLowsideConfiguration.SingletonId)
            .ExecuteUpdateAsync(s => s
                .SetProperty(c => c.Enabled, false)
                .SetProperty(c => c.UpdatedAt, DateTime.UtcNow), cancellationToken);
        return changed > 0;
    }

    public async Task<LowsideConfiguration?> CreateLowsideConfig(LowsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Only the listed fields are copied, so the caller's object is not tracked. An empty id
        // becomes a time-ordered version 7 GUID, and a null tenant falls back to the event bus
        // tenant.
        var entity = new LowsideConfiguration
        {
            Id = string.IsNullOrEmpty(configuration.Id) ? Guid.CreateVersion7().ToString() : configuration.Id,
            StorageId = configuration.StorageId,
            StorageName = configuration.StorageName,
            ProtocolType = configuration.ProtocolType,
            Valid = configuration.Valid,
            TenantId = configuration.TenantId ?? tenantProvider.TenantId
        };

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.LowsideConfigurations.Add(entity);
        try
        {
            await context.SaveChangesAsync(cancellationToken);
            return entity;
        }
        catch (DbUpdateException exception) when (DbErrors.IsUniqueViolation(exception))
        {
            // Only a unique violation (duplicate storage id or id) is turned into null; other
            // DbUpdateExceptions propagate.
            logger.LogWarning("A lowside configuration for storage {StorageId} (or with id {Id}) already exists.",
                entity.StorageId, entity.Id);
            return null;
        }
    }

    public async Task<bool> UpdateLowsideConfig(LowsideConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var stored = await context.LowsideConfigurations.FirstOrDefaultAsync(c => c.Id == configuration.Id, cancellationToken);
        if (stored == null)
        {
            return false;
        }

        // The check runs only when the storage id changes and leaves this row out, so keeping the
        // same storage id always passes it.
        if (stored.StorageId != configuration.StorageId
            && await context.LowsideConfigurations.AnyAsync(c => c.StorageId == configuration.StorageId && c.Id != configuration.Id, cancellationToken))
        {
            logger.LogWarning("Storage {StorageId} already has another lowside configuration.", configuration.StorageId);
            return false;
        }

        // The row was loaded tracked, so these assignments become an UPDATE when saved below.
        stored.StorageId = configuration.StorageId;
        stored.StorageName = configuration.StorageName;
        stored.ProtocolType = configuration.ProtocolType;
        stored.Valid = configuration.Valid;
        stored.TenantId = configuration.TenantId;
        try
        {
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }
        catch (DbUpdateException exception) when (DbErrors.IsUniqueViolation(exception))
        {
            // This catches the race where another row takes the storage between the check above
            // and this save.
            logger.LogWarning("Storage {StorageId} already has another lowside configuration.", configuration.StorageId);
            return false;
        }
    }

    public async Task<bool> DeleteLowsideConfig(string configurationId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // One DELETE runs without loading the row; false means no configuration had that id.
        return await context.LowsideConfigurations.Where(c => c.Id == configurationId).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task<LowsideConfiguration?> GetLowsideConfigById(string configurationId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.LowsideConfigurations.AsNoTracking().FirstOrDefaultAsync(c => c.Id == configurationId, cancellationToken);
    }

    public async Task<LowsideConfiguration?> GetLowsideConfigByStorageId(string storageId, bool asNoTracking = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.LowsideConfigurations.AsNoTracking().FirstOrDefaultAsync(c => c.StorageId == storageId, cancellationToken);
    }

    public async Task<bool> SetLowsideConfigValidity(string configurationId, bool valid, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The flag is set by a single UPDATE in the database. PostgreSQL counts matched rows, so
        // the result is true whenever the id exists, even if the value was already the same, and
        // false only for an unknown id.
        return await context.LowsideConfigurations
            .Where(c => c.Id == configurationId)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.Valid, valid), cancellationToken) > 0;
    }

    public async Task<IEnumerable<LowsideConfiguration>> GetAllLowsideConfigs(bool includeInvalid = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.LowsideConfigurations.AsNoTracking();
        if (!includeInvalid)
        {
            query = query.Where(c => c.Valid);
        }

        // Ordering by id after the storage name keeps the order stable when names are equal.
        return await query.OrderBy(c => c.StorageName).ThenBy(c => c.Id).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A token that cannot be decrypted (for example after the database key changed) comes back
    /// empty, so the highside refuses the calls and the administrator sets it again.
    /// </summary>
    private string Decrypt(string storedToken)
    {
        // Empty is how SetGlobalLowsideConfig stores a missing token, so it returns empty without
        // touching the key.
        if (string.IsNullOrEmpty(storedToken))
        {
            return string.Empty;
        }

        try
        {
            // A new AES instance comes from the factory for each call, the same way
            // SetGlobalLowsideConfig encrypts.
            return aesFactory.CreateManagedAes().DecryptUtf8FromBase64(storedToken);
        }
        catch (Exception exception) when (exception is System.Security.Cryptography.CryptographicException or FormatException or InvalidOperationException)
        {
            // Only these three exception types give an empty token; any other exception propagates
            // to the reader of the global configuration.
            logger.LogError(exception, "The stored highside authorization token could not be decrypted; set the global lowside configuration again.");
            return string.Empty;
        }
    }
}
