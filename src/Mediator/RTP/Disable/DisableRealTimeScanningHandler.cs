/*
 * Turns off real-time scanning for a storage, or for one repository within it. It collects the
 * matching real-time scans, keeps only those that are Running or Idle, and publishes a
 * StopScanEvent for each one. When no scan qualifies, it logs an error and returns Error without
 * publishing anything. Once every publish has completed, it writes an audit entry and a debug log
 * and returns Success.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Logging;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StopScan;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.RTP.Disable;

public class DisableRealTimeScanningHandler : IRequestHandler<DisableRealTimeScanningRequest, DisableRealTimeScanningResponse>
{
    private readonly IScanAdvancedRepository _scanAdvancedRepository;
    private readonly IScanRepository _scanRepository;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly IAuditLogger _auditLogger;
    private readonly ILogger<DisableRealTimeScanningHandler> _logger;

    public DisableRealTimeScanningHandler(
        IScanAdvancedRepository scanAdvancedRepository,
        IScanRepository scanRepository,
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        IAuditLogger auditLogger,
        ILogger<DisableRealTimeScanningHandler> logger)
    {
        _scanAdvancedRepository = scanAdvancedRepository;
        _scanRepository = scanRepository;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _auditLogger = auditLogger;
        _logger = logger;
    }

    public async Task<DisableRealTimeScanningResponse> Handle(DisableRealTimeScanningRequest request, CancellationToken cancellationToken)
    {
        IEnumerable<global::Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite> scans;

        if (request.RepositoryId == null)
        {
            scans = await _scanAdvancedRepository.GetRealTimeScansForStorage(request.StorageId, cancellationToken);
        }
        else
        {
            var realTimeScanProjection = await _scanRepository.GetOneByScanTypeStorageAndRepositoryId(
                request.StorageId,
                ScanType.RealTime,
                request.RepositoryId,
                cancellationToken);

            // The conversion runs before the null check, but its result is used only when a
            // projection was found; a null projection leaves scans empty.
            var realTimeScan = global::Mddso.Common.Data.Composites.ScanCompositeBase.ConvertScanProjectionToScanComposite(realTimeScanProjection);
            scans = realTimeScanProjection == null
                ? []
                : [realTimeScan];
        }

        // Scans in any other state are dropped, so a storage whose only real-time scan is in a
        // different state ends in the Error response below.
        scans = scans
            .Where(s => s.ScanningState is ScanningState.Running or ScanningState.Idle);

        // Materialized so the length check and the publishing enumerate the filtered sequence only
        // once.
        var scanComposites = scans as global::Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite[] ?? scans.ToArray();

        // This case returns Error, whereas the delete handler returns NotFound when a repository
        // has no real-time scan.
        if (scanComposites.Length == 0)
        {
            _logger.LogError("No running real time scans found for storage {StorageId} and repository {RepositoryId} for disabling",
                request.StorageId,
                request.RepositoryId);

            return new DisableRealTimeScanningResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real-time scan not activated for storage and repository"
            };
        }

        // The Select is deferred; each StopScanEvent is published when Task.WhenAll enumerates
        // tasks, one event per scan ID.
        var tasks = scanComposites
            .Select(s => _eventBusService.Publish(new StopScanEvent
                                            {
                                                TenantId = _tenantProvider.TenantId,
                                                ScanId = s.Id,
                                                UserInfo = request.UserInfo,
                                            },
            cancellationToken));

        await Task.WhenAll(tasks);

        // The audit entry is written only after all stops have been published. A faulted publish
        // throws before this line, so no audit entry is recorded.
        await _auditLogger.Log(LogLevel.Debug, LogType.MessageThisLevelIsWhenPublished, request.UserInfo.UserName, AuditLogMessage(request.StorageId, request.RepositoryId), cancellationToken);

        _logger.LogDebug("Successfully disabled real time scanning for storage {StorageId} and repository {RepositoryId}",
            request.StorageId,
            request.RepositoryId);

        return new DisableRealTimeScanningResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }

    /// <summary>
    /// With storage "s1" and a null repository, this gives "Disabled real time scanning for
    /// storageId s1"; supplying a repository appends ", repositoryId" and its value.
    /// </summary>
    private static string AuditLogMessage(string storageId, string? repositoryId) =>
        repositoryId == null
            ? $"Disabled real time scanning for storageId {storageId}"
            : $"Disabled real time scanning for storageId {storageId}, repositoryId {repositoryId}";

}
