/*
 * Removes real-time protection for a storage, or for one repository within it. It gathers the
 * real-time scan IDs and publishes one DeleteScanEvent per scan on the event bus. It then writes
 * an audit entry and, unless the delete is forced, resets each scan's statistics to zero. The
 * publishes are built with a deferred Select, so they only start when Task.WhenAll enumerates
 * them, which happens after the audit entry is written. A repository with no real-time scan
 * returns NotFound before anything is published or logged.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Logging;
using Jalridex.Mddso.Api.EventBus;
using Mddso.Common.Events.Scans;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.RTP.Delete;

public class DeleteRealTimeScanHandler : IRequestHandler<DeleteRealTimeScanRequest, DeleteRealTimeScanResponse>
{
    private readonly IEventBusService _eventBusService;
    private readonly IScanAdvancedRepository _scanRepositoryAdvanced;
    private readonly IScanRepository _scanRepository;
    private readonly IScanStatisticsRepository _scanStatisticsRepository;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly IAuditLogger _auditLogger;

    public DeleteRealTimeScanHandler(IEventBusService eventBusService,
                                     IScanAdvancedRepository scanRepositoryAdvanced,
                                     IScanRepository scanRepository,
                                     IScanStatisticsRepository scanStatisticsRepository,
                                     IEventBusTenantProvider tenantProvider,
                                     IAuditLogger auditLogger)
    {
        _eventBusService = eventBusService;
        _scanRepositoryAdvanced = scanRepositoryAdvanced;
        _scanRepository = scanRepository;
        _scanStatisticsRepository = scanStatisticsRepository;
        _tenantProvider = tenantProvider;
        _auditLogger = auditLogger;
    }

    public async Task<DeleteRealTimeScanResponse> Handle(DeleteRealTimeScanRequest request, CancellationToken cancellationToken)
    {
        IEnumerable<string> scanIds;
        if (request.RepositoryId == null)
        {
            // Without a repository, every real-time scan of the storage is targeted. An empty
            // result publishes nothing, writes an audit entry listing no IDs, and still returns
            // Success.
            scanIds = _scanRepositoryAdvanced.GetRealTimeScansForStorage(request.StorageId, cancellationToken).Result.Select(s => s.Id);
        }
        else
        {
            // With a repository, only the single real-time scan for that storage and repository
            // pair is looked up.
            var projectProtectionScan = await _scanRepository.GetOneByScanTypeStorageAndRepositoryId(
                request.StorageId,
                ScanType.RealTime,
                request.RepositoryId,
                cancellationToken);

            if (projectProtectionScan == null)
            {
                return new DeleteRealTimeScanResponse
                {
                    ResponseMessage = "Real-time scan not activated for storage and repository",
                    Result = HandlerResponse.ResultType.NotFound
                };
            }

            scanIds = [projectProtectionScan.Id];
        }

        // Materialized once because the IDs are enumerated three times: for the events, for the
        // audit text and for the statistics reset. An existing array is reused as is.
        var scans = scanIds as string[] ?? scanIds.ToArray();
        // Each event carries exactly one scan, so N scans produce N separate publishes. The Select
        // is lazy, so nothing is published on this line.
        IEnumerable<Task> deleteTasks = scans.Select(id => _eventBusService.Publish(new DeleteScanEvent
                                                                                    {
                                                                                        TenantId = _tenantProvider.TenantId,
                                                                                        UserInfo = request.UserInfo,
                                                                                        Scans =
                                                                                        [
                                                                                            new ScanDeleteInformation
                                                                                            {
                                                                                                ScanId = id,
                                                                                                DeleteHandling = new DeleteHandling
                                                                                                {
                                                                                                    ForceDelete = request.ForceDelete,
                                                                                                    ScanType = ScanType.RealTime
                                                                                                }
                                                                                            }
                                                                                        ]
                                                                                    },
                                                cancellationToken));

        // The message depends on the force flag and joins the IDs with spaces. For example,
        // ForceDelete false with scans "a" and "b" gives "Deleted the realtime protection for a
        // b".
        await _auditLogger.Log(LogLevel.Debug, LogType.MessageThisLevelIsWhenPublished, request.UserInfo.UserName, $"{(request.ForceDelete ? "Cleared" : "Deleted")} the realtime protection for {string.Join(' ', scans)}", cancellationToken);

        // Enumerating deleteTasks here starts all publishes concurrently. If any of them faults,
        // awaiting throws and the statistics reset is skipped.
        await Task.WhenAll(deleteTasks);

        // Forced deletes skip the statistics reset entirely, even though their audit text says
        // "Cleared".
        if (!request.ForceDelete)
        {
            // clear statistics
            IEnumerable<Task> clearStatisticsTasks = scans.Select(id => ClearStatistics(id, cancellationToken));
            // Any scan with no statistics record makes ClearStatistics throw
            // InvalidOperationException, which fails the request after the delete events have
            // already gone out.
            await Task.WhenAll(clearStatisticsTasks);
        }

        return new DeleteRealTimeScanResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }

    /// <summary>
    /// Reads the stored statistics only to carry their RowVersion forward, then overwrites the
    /// record with a zeroed one under the same ID through Update.
    /// </summary>
    public async Task ClearStatistics(string scanId, CancellationToken cancellationToken)
    {
        var currentStatistics = await _scanStatisticsRepository.GetById(scanId, cancellationToken)
                                ?? throw new InvalidOperationException($"No statistics found for Scan ID: {scanId}");

        // Only Id and RowVersion survive. Every counter is set to 0, the three lists are emptied,
        // Duration becomes TimeSpan.Zero and StartTime becomes DateTime.MinValue.
        var freshStatistics = new ScanStatistics
        {
            Id = scanId,
            TotalFiles = 0,
            AllowedLicenses = [],
            BlockedLicenses = [],
            AppliedRemediations = [],
            Duration = TimeSpan.Zero,
            StartTime = DateTime.MinValue,
            TotalPackages = 0,
            TotalVulnerabilities = 0,
            InfectedFiles = 0,
            FilesWithSecrets = 0,
            Critical = 0,
            High = 0,
            Medium = 0,
            Low = 0,
            Unknown = 0,
            PackagesWithVulnerabilities = 0,
            RowVersion = currentStatistics.RowVersion,
        };

        await _scanStatisticsRepository.Update(freshStatistics, cancellationToken);
    }
}
