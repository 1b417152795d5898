/*
 * Reacts to a notification that a lowside storage configuration changed. An Added change records a
 * pending cross-domain notification, unless a valid highside configuration is already mapped to
 * that lowside storage name. Updated, Deleted and Moved changes invalidate the mapped highside
 * configuration and drop the notifications for that storage. The lowside storage name is the only
 * key linking the notification to highside state. The handler returns Success whenever neither
 * branch throws.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Highside.ReceiveConfigurationNotification;

public class ReceiveLowsideConfigurationNotificationHandler(
    IHighsideConfigService highsideConfigService,
    ICrossDomainNotificationService crossDomainNotificationService,
    ILogger<ReceiveLowsideConfigurationNotificationHandler> logger
) : IRequestHandler<ReceiveLowsideConfigurationNotification, ReceiveLowsideConfigurationNotificationResponse>
{
    public async Task<ReceiveLowsideConfigurationNotificationResponse> Handle(
        ReceiveLowsideConfigurationNotification request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received lowside configuration notification: StorageName='{StorageName}', ProtocolType='{ProtocolType}', ChangeType='{ChangeType}'.",
            request.StorageName,
            request.ProtocolType,
            request.ChangeType);

        // Updated, Deleted and Moved are handled the same way; any other change type throws
        // rather than being ignored.
        switch (request.ChangeType)
        {
            case LowsideConfigurationChangeType.Added:
                await HandleAdded(request.StorageName, request.ProtocolType, cancellationToken);
                break;

            case LowsideConfigurationChangeType.Updated:
            case LowsideConfigurationChangeType.Deleted:
            case LowsideConfigurationChangeType.Moved:
                await HandleInvalidating(request.StorageName, cancellationToken);
                break;

            default:
                throw new ArgumentException($"Unsupported change type: {request.ChangeType}", nameof(request.ChangeType));
        }

        return new ReceiveLowsideConfigurationNotificationResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }

    /// <summary>
    /// Only valid configurations count as an existing mapping, so a configuration the service
    /// treats as invalid does not block a new pending notification. For example, an Added for
    /// storage X with a valid mapping is skipped. If X's mapping was invalidated by an earlier
    /// Updated notification, the same Added upserts a pending notification.
    /// </summary>
    private async Task HandleAdded(string storageName, global::Mddso.Common.Models.ProtocolType protocolType, CancellationToken cancellationToken)
    {
        var existingConfig = await highsideConfigService.GetHighsideConfigByLowsideStorageName(storageName, includeInvalid: false, cancellationToken);

        if (existingConfig is not null)
        {
            logger.LogInformation("Highside configuration already exists for lowside storage '{StorageName}'. Skipping pending notification.",
                storageName);
            return;
        }

        // Upsert rather than insert, so a repeated Added notification for the same storage updates
        // the pending entry instead of creating another.
        await crossDomainNotificationService.UpsertPendingNotification(storageName, protocolType, cancellationToken);

        logger.LogInformation("Upserted pending notification for new lowside storage '{StorageName}'.",
            storageName);
    }

    /// <summary>
    /// Invalidation runs before the notifications are cleared. If invalidation throws, the
    /// notifications stay in place and the exception propagates to the caller.
    /// </summary>
    private async Task HandleInvalidating(string storageName, CancellationToken cancellationToken)
    {
        await highsideConfigService.InvalidateHighsideConfigByLowsideStorageName(storageName, cancellationToken);
        await crossDomainNotificationService.DeleteNotificationsForStorage(storageName, cancellationToken);

        logger.LogInformation("Invalidated highside configuration and cleared notifications for lowside storage '{StorageName}'.",
            storageName);
    }
}
