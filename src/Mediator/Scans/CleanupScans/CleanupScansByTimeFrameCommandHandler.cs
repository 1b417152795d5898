/*
 * Bulk-deletes finished scans older than a cutoff derived from the requested time frame. The time
 * frame becomes a UTC cutoff, which feeds an expression filter evaluated by the advanced scan
 * repository. Every matched scan is then deleted concurrently: its packages are cleaned, its
 * statistics removed and a delete event published. A failure on one scan is counted rather than
 * rethrown, and the counts go to both an audit entry and the response. A static semaphore lets one
 * cleanup run at a time across all handler instances.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Scans;
using Mddso.Common.Logging;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Linq.Expressions;

namespace Jalridex.Mddso.Api.Mediator.Scans.CleanupScans;

public class CleanupScansByTimeFrameCommandHandler(
    IEventBusService eventBusService,
    IAuditLogger auditLogger,
    IPackageRepository packagesRepository,
    IScanAdvancedRepository scanAdvancedRepository,
    IScanStatisticsRepository scanStatisticsRepository,
    IEventBusTenantProvider tenantProvider,
    ILogger<CleanupScansByTimeFrameCommandHandler> logger)
    : IRequestHandler<CleanupScansByTimeFrameCommandRequest, CleanupScansByTimeFrameCommandResponse>
{
    /// <summary>
    /// Static with a single slot, so every instance of the handler in the process shares it and a
    /// second cleanup waits for the first to finish.
    /// </summary>
    private static readonly SemaphoreSlim CleanupSemaphore = new(1, 1);

    public async Task<CleanupScansByTimeFrameCommandResponse> Handle(
        CleanupScansByTimeFrameCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var deletedCount = 0;
        var failedCount = 0;
        var totalScansFound = 0;

        // Acquired before the try, so the finally releases only a slot that was actually taken;
        // cancellation during the wait throws without a release.
        await CleanupSemaphore.WaitAsync(cancellationToken);

        try
        {
            var cutoffDate = CalculateCutoffDate(request.TimeFrame);
            logger.LogInformation(
                "Starting scan cleanup for scans older than {CutoffDate} (TimeFrame: {TimeFrame})",
                cutoffDate, request.TimeFrame);

            var filter = BuildTimeFrameFilter(cutoffDate);

            var scansToDelete = await scanAdvancedRepository.GetScansByCustomFilters(filter, cancellationToken);

            if (scansToDelete.Count == 0)
            {
                logger.LogInformation("No scans found older than {CutoffDate}", cutoffDate);
                
                await auditLogger.Log(
                    LogLevel.Information,
                    LogType.ScanDelete,
                    request.UserInfo.UserName,
                    $"Cleanup scan operation completed: No scans found older than {cutoffDate:yyyy-MM-dd}", cancellationToken);
                
                // Returning from inside the try still runs the finally, so the semaphore is
                // released on this path too.
                return new CleanupScansByTimeFrameCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = $"No scans found to clean up.",
                    DeletedScansCount = 0,
                    TotalScansFound = 0
                };
            }

            totalScansFound = scansToDelete.Count;
            logger.LogInformation("Found {TotalScans} scans to delete", totalScansFound);

            // Select with an async lambda starts one task per scan, so the deletions run
            // concurrently. Each task catches its own exception, so one failure does not fault the
            // WhenAll.
            var deleteTasks = scansToDelete.Select(async scan =>
            {
                try
                {
                    await DeleteScanAndDependencies(scan, request.UserInfo, cancellationToken);
                    // The counters are shared by concurrent tasks, hence Interlocked. The returned
                    // value drives progress logging, e.g. the 10th, 20th and 30th successful
                    // deletions each log a line.
                    var deletedSoFar = Interlocked.Increment(ref deletedCount);

                    if (deletedSoFar % 10 == 0)
                    {
                        logger.LogInformation(
                            "Progress: Deleted {DeletedCount}/{TotalCount} scans",
                            deletedSoFar, totalScansFound);
                    }
                }
                catch (Exception ex)
                {
                    Interlocked.Increment(ref failedCount);
                    logger.LogError(ex, "Failed to delete scan {ScanId}", scan.Id);
                }
            });

            // The counters are read only after this point, when every task has finished.
            await Task.WhenAll(deleteTasks);

            logger.LogInformation(
                "Cleanup completed: {DeletedCount} scans deleted, {FailedCount} failed out of {TotalScansFound} total.",
                deletedCount, failedCount, totalScansFound);
            
            await auditLogger.Log(
                LogLevel.Information,
                LogType.ScanDelete,
                request.UserInfo.UserName,
                $"Bulk cleanup for scans older than {cutoffDate:yyyy-MM-dd}: {deletedCount} deleted, {failedCount} failed, {totalScansFound} total", cancellationToken);
        }
        finally
        {
            CleanupSemaphore.Release();
        }

        // Any failed deletion makes the whole result InternalError even if most scans were
        // removed, e.g. 50 found, 48 deleted and 2 failed gives InternalError with those counts in
        // the message.
        return new CleanupScansByTimeFrameCommandResponse
        {
            Result = failedCount > 0 ? HandlerResponse.ResultType.InternalError : HandlerResponse.ResultType.Success,
            ResponseMessage =
                $"Cleanup completed: {deletedCount} scans deleted, {failedCount} failed out of {totalScansFound} total.",
            DeletedScansCount = deletedCount,
            TotalScansFound = totalScansFound
        };
    }

    /// <summary>
    /// Maps a time frame to a UTC cutoff. The Hour values subtract hours, e.g. Hours2 gives now
    /// minus 2 hours. ClearAll uses DateTime.MaxValue so every finished scan matches the filter.
    /// </summary>
    private static DateTime CalculateCutoffDate(TimeFrame timeFrame)
    {
        return timeFrame switch
        {
            TimeFrame.Hour1 => DateTime.UtcNow.AddHours(-1),
            TimeFrame.Hours2 => DateTime.UtcNow.AddHours(-2),
            TimeFrame.Hours3 => DateTime.UtcNow.AddHours(-3),
            TimeFrame.Days7 => DateTime.UtcNow.AddDays(-7),
            TimeFrame.Days30 => DateTime.UtcNow.AddDays(-30),
            TimeFrame.Days90 => DateTime.UtcNow.AddDays(-90),
            TimeFrame.ClearAll => DateTime.MaxValue,
            _ => throw new ArgumentOutOfRangeException(nameof(timeFrame), timeFrame, "Invalid time frame value")
        };
    }

    /// <summary>
    /// Returned as an expression tree rather than a delegate, so the repository receives the
    /// condition itself. A scan matches only if its StopTime is before the cutoff and its state is
    /// neither Running nor New, so scans that are in progress or not started are never selected.
    /// </summary>
    private static Expression<Func<ScanCompositeProjectionSql, bool>> BuildTimeFrameFilter(DateTime cutoffDate)
    {
        return s =>
            s.StopTime < cutoffDate &&
            s.ScanningState != ScanningState.Running &&
            s.ScanningState != ScanningState.New;
    }

    /// <summary>
    /// Steps run in order: packages, then statistics, then the event. An exception in an earlier
    /// step skips the later ones, and the caller counts the scan as failed. The event is non-forced
    /// and carries the scan's type and the requesting user.
    /// </summary>
    private async Task DeleteScanAndDependencies(
        ScanComposite scan,
        UserInfo userInfo,
        CancellationToken cancellationToken)
    {
        await packagesRepository.CleanupPackagesForDeletedScan(scan.Id, cancellationToken);
        logger.LogDebug("Cleaned up packages for scan {ScanId}", scan.Id);

        await scanStatisticsRepository.Delete(scan.Id, cancellationToken);
        logger.LogDebug("Deleted scan statistics for scan {ScanId}", scan.Id);

        var deleteEvent = new DeleteScanEvent
        {
            TenantId = tenantProvider.TenantId,
            UserInfo = userInfo,
            Scans =
            [
                new ScanDeleteInformation
                {
                    ScanId = scan.Id,
                    DeleteHandling = new DeleteHandling
                    {
                        ForceDelete = false,
                        ScanType = scan.ScanType
                    }
                }
            ]
        };

        await eventBusService.Publish(deleteEvent, cancellationToken);
        logger.LogDebug("Published delete event for scan {ScanId}", scan.Id);
    }
}
