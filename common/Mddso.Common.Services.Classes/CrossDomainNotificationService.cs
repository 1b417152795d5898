/*
 * Reads, deletes and upserts cross-domain notification rows, each method opening its own
 * short-lived context from the factory so the service holds no database state between calls. Reads
 * are untracked, and deletes run as set-based statements without loading rows. The upsert reuses
 * the row found by storage name, resetting it to an unacknowledged Added notice stamped with the
 * current UTC time.
 */
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Mddso.Common.Models.HighSide;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Services.Classes;

/// <inheritdoc cref="ICrossDomainNotificationService" />
public class CrossDomainNotificationService(
    IDbContextFactory<CommonDbContext> contextFactory,
    IEventBusTenantProvider tenantProvider) : ICrossDomainNotificationService
{
    public async Task<IEnumerable<CrossDomainNotification>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.CrossDomainNotifications.AsNoTracking()
            .OrderByDescending(n => n.ReceivedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<CrossDomainNotification?> GetById(string notificationId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.CrossDomainNotifications.AsNoTracking().FirstOrDefaultAsync(n => n.Id == notificationId, cancellationToken);
    }

    public async Task<bool> Delete(string notificationId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // True only when a row with that id was deleted; a missing id returns false rather than
        // throwing.
        return await context.CrossDomainNotifications.Where(n => n.Id == notificationId).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task<int> DeleteNotificationsForStorage(string storageName, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Returns the number of rows removed, zero when the storage has none.
        return await context.CrossDomainNotifications.Where(n => n.StorageName == storageName).ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<CrossDomainNotification> UpsertPendingNotification(string storageName, ProtocolType protocolType,
        CancellationToken cancellationToken = default)
    {
        // Two notices for the same storage may race: the loser of the insert hits the unique index
        // on the storage name and updates the winner's row instead.
        for (var attempt = 0; ; attempt++)
        {
            // A fresh context per attempt, so the retry does not carry the failed Add in its
            // change tracker.
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            var notification = await context.CrossDomainNotifications.FirstOrDefaultAsync(n => n.StorageName == storageName, cancellationToken);
            if (notification == null)
            {
                // TenantId is set only on creation; an existing row keeps its tenant.
                notification = new CrossDomainNotification { StorageName = storageName, TenantId = tenantProvider.TenantId };
                context.CrossDomainNotifications.Add(notification);
            }

            notification.ProtocolType = protocolType;
            notification.ChangeType = NotificationChangeType.Added;
            notification.ReceivedAt = DateTime.UtcNow;
            // Every upsert marks the notice unacknowledged again, even if the row had been
            // acknowledged.
            notification.Acknowledged = false;
            // Only the first attempt swallows a unique violation; the loop then reloads, finds the
            // row the other writer inserted and updates it. A second failure propagates.
            try
            {
                await context.SaveChangesAsync(cancellationToken);
                return notification;
            }
            catch (DbUpdateException exception) when (attempt == 0 && DbErrors.IsUniqueViolation(exception))
            {
            }
        }
    }
}
