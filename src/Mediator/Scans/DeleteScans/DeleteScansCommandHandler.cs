/*
 * Deletes scans chosen by id, one after another. For each non-empty id it loads the scan,
 * publishes a delete event, writes an audit entry and then cleans up the scan's packages. Null or
 * empty ids are skipped silently, and ids that are not found are skipped with a warning. The
 * response is built before the loop and never changed, so it reports Success unless an exception
 * escapes.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Scans;
using Mddso.Common.Logging;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.DeleteScans;

public class DeleteScansCommandHandler(
    IEventBusService eventBusService,
    IAuditLogger auditLogger,
    IPackageRepository packagesRepository,
    IScanRepository scanRepository,
    IEventBusTenantProvider tenantProvider,
    ILogger<DeleteScansCommandHandler> logger)
    : IRequestHandler<DeleteScansCommandRequest, DeleteScansCommandResponse>
{
    public async Task<DeleteScansCommandResponse> Handle(DeleteScansCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = new DeleteScansCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Delete events for the scans have been successfully published."
        };

        // Duplicate ids are not filtered here, so each occurrence is looked up and processed
        // again.
        foreach (var scanId in request.ScanIds.Where(scanId => !string.IsNullOrEmpty(scanId)))
        {
            var scanComposite = await scanRepository.GetById(scanId, cancellationToken);
            if (scanComposite == null)
            {
                logger.LogWarning("Scan {ScanId} not found, skipping deletion.", scanId);
                continue;
            }

            await DeleteScanAndLog(scanComposite, request.UserInfo, cancellationToken);
            
            // Package cleanup comes after the event is published and audited. If publishing
            // throws, packages for this scan and for all later ids are left untouched.
            await packagesRepository.CleanupPackagesForDeletedScan(scanComposite.Id, cancellationToken);
        }

        return response;
    }

    /// <summary>
    /// Builds a non-forced delete event for this single scan and publishes it. It then audits the
    /// attempt with the storage, repository name and reference, and stop time, writing a null
    /// service name as "Unknown Storage".
    /// </summary>
    private async Task DeleteScanAndLog(
        global::Mddso.Common.Data.Projections.ScanCompositeProjectionSql scanProjection,
        UserInfo userInfo,
        CancellationToken cancellationToken)
    {
        var deleteEvent = new DeleteScanEvent
        {
            TenantId = tenantProvider.TenantId,
            UserInfo = userInfo,
            Scans =
            [
                new ScanDeleteInformation
                {
                    ScanId = scanProjection.Id,
                    DeleteHandling = new DeleteHandling
                    {
                        ForceDelete = false,
                        ScanType = scanProjection.ScanType
                    }
                }
            ]
        };

        await eventBusService.Publish(deleteEvent, cancellationToken);
        logger.LogInformation("Successfully published delete event for Scan ID: {ScanId}", scanProjection.Id);

        var storage = scanProjection.ServiceName ?? "Unknown Storage";
        var repository = scanProjection.RepositoryReference;
        await auditLogger.Log(
            LogLevel.Information,
            LogType.ScanDelete,
            userInfo.UserName,
            $"Attempt to delete scan for {storage}/{scanProjection.RepositoryName}:{repository} scanned at {scanProjection.StopTime}", cancellationToken);
    }
}
