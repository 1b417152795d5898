/*
 * Deletes a batch of job ids, each of which may name either a stored scan or a scan schedule. Ids
 * that the scan repository finds are treated as scans: each real-time scan is first sent through
 * its own delete request, then all found scans are deleted together through a single batch request
 * via the mediator. Ids not found as scans go to the scheduler over the event bus through
 * TryDeleteSchedules, which reports its misses instead of throwing. The outcomes are then merged
 * into one response with Success, MultiStatus, NotFound or the batch delete's own failure status.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;
using Jalridex.Mddso.Api.Mediator.RTP.Delete;
using Jalridex.Mddso.Api.Mediator.Scans.DeleteScans;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.DeleteJobs;

internal sealed class DeleteJobsCommandHandler : IRequestHandler<DeleteJobsCommandRequest, DeleteJobsCommandResponse>
{
    private readonly IScanAdvancedRepository scanAdvancedRepository;
    private readonly IMediator mediator;
    private readonly IEventBusService eventBusService;
    private readonly IEventBusTenantProvider tenantProvider;
    private readonly ILogger<DeleteJobsCommandHandler> logger;

    public DeleteJobsCommandHandler(
        IScanAdvancedRepository scanAdvancedRepository,
        IMediator mediator,
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        ILogger<DeleteJobsCommandHandler> logger)
    {
        this.scanAdvancedRepository = scanAdvancedRepository;
        this.mediator = mediator;
        this.eventBusService = eventBusService;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }

    public async Task<DeleteJobsCommandResponse> Handle(
        DeleteJobsCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null or empty list is rejected as an Error before any repository or bus call is made.
        if (request.JobIds == null || request.JobIds.Count == 0)
        {
            return new DeleteJobsCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "At least one job id must be provided.",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        var scans = await this.scanAdvancedRepository.GetScansByIds(request.JobIds, cancellationToken);
        // The dictionary is used only to test whether a requested id matched a scan.
        var scansById = scans.ToDictionary(s => s.Id);

        // Any requested id without a matching scan is assumed to be a schedule id. For example, a
        // request for [a, b, c] where scans a and c are found sends only [b] to the scheduler.
        var scheduleCandidateIds = request.JobIds
            .Where(id => !scansById.ContainsKey(id))
            .ToList();
        // TryDeleteSchedules catches its own failures, so schedule problems never abort the scan
        // work that follows.
        var (scheduleDeletedIds, scheduleMissingIds) = await this.TryDeleteSchedules(scheduleCandidateIds, cancellationToken);

        var rtpDisableFailures = new List<string>();
        // Only real-time scans get this per-scan step, with ForceDelete false. A failure is logged
        // and recorded, but the scan still stays in idsToDelete and goes into the batch delete
        // below.
        foreach (var scan in scans.Where(s => s.ScanType == ScanType.RealTime))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var rtpResponse = await this.mediator.Send(new DeleteRealTimeScanRequest
            {
                StorageId = scan.StorageId!,
                RepositoryId = scan.ScanPartition!,
                ForceDelete = false,
                UserInfo = request.UserInfo
            }, cancellationToken);

            if (rtpResponse.Result != HandlerResponse.ResultType.Success)
            {
                this.logger.LogWarning(
                    "DeleteJobsCommandHandler: DeleteRealTimeScan failed for job {JobId}: {Message}",
                    scan.Id,
                    rtpResponse.ResponseMessage);
                rtpDisableFailures.Add(scan.Id);
            }
        }

        // Built from request.JobIds rather than from scans, so the request order is kept.
        var idsToDelete = request.JobIds.Where(scansById.ContainsKey).ToList();

        // NotFound is returned only when no id matched a scan and the scheduler removed nothing.
        // In that case every requested id was a schedule candidate, and the misses are reported
        // back.
        if (idsToDelete.Count == 0 && scheduleDeletedIds.Count == 0)
        {
            return new DeleteJobsCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "None of the provided job ids were found.",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                FailedJobIds = scheduleMissingIds
            };
        }

        var scanDeletedIds = new List<string>();
        if (idsToDelete.Count > 0)
        {
            var deleteResponse = await this.mediator.Send(new DeleteScansCommandRequest
            {
                ScanIds = idsToDelete.ToList(),
                UserInfo = request.UserInfo
            }, cancellationToken);

            // A failed batch delete returns its own status and marks every requested id as failed,
            // including schedule ids that were already removed above.
            if (deleteResponse.Result != HandlerResponse.ResultType.Success)
            {
                this.logger.LogWarning(
                    "Underlying DeleteScansCommand returned {Result}: {Message}",
                    deleteResponse.Result,
                    deleteResponse.ResponseMessage);

                return new DeleteJobsCommandResponse
                {
                    Result = deleteResponse.Result,
                    ResponseKey = deleteResponse.ResponseKey,
                    ResponseMessage = deleteResponse.ResponseMessage,
                    FailedJobIds = request.JobIds.ToArray()
                };
            }

            // Scans whose real-time delete failed are left out of the deleted list, even though
            // they went through the batch delete. For example, idsToDelete [a, c] with c failing
            // gives [a].
            scanDeletedIds = idsToDelete.Except(rtpDisableFailures).ToList();
        }

        var deletedJobIds = scanDeletedIds.Concat(scheduleDeletedIds).ToList();
        // Any failure turns the result from Success into MultiStatus; Distinct collapses repeated
        // ids.
        var failedJobIds = scheduleMissingIds.Concat(rtpDisableFailures).Distinct().ToList();
        var result = failedJobIds.Count == 0
            ? HandlerResponse.ResultType.Success
            : HandlerResponse.ResultType.MultiStatus;

        return new DeleteJobsCommandResponse
        {
            Result = result,
            ResponseKey = failedJobIds.Count == 0 ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = failedJobIds.Count == 0
                ? "Jobs deleted"
                : $"Jobs deleted with {failedJobIds.Count} failure(s).",
            DeletedJobIds = deletedJobIds,
            FailedJobIds = failedJobIds
        };
    }

    /// <summary>
    /// Asks the scheduler, over the event bus, to delete the given ids as scan schedules.
    ///
    /// The scheduler RPC response carries the ids actually removed; any candidate id not in that
    /// list is surfaced back to the caller as "not found".
    ///
    /// Any failure here is reported as "not found" rather than aborting the whole request.
    /// </summary>
    private async Task<(List<string> deletedIds, List<string> missingIds)> TryDeleteSchedules(
        List<string> candidateIds,
        CancellationToken cancellationToken)
    {
        // When every id matched a scan, the scheduler is not contacted at all.
        if (candidateIds.Count == 0)
        {
            return ([], []);
        }

        try
        {
            var rpcResponse = await this.eventBusService.PublishRpc<DeleteScheduledScanEvent, RemoveScanSchedulesEventRpcResponse>(
                new DeleteScheduledScanEvent
                {
                    TenantId = this.tenantProvider.TenantId,
                    ScheduledScanIds = candidateIds
                },
                cancellationToken);

            if (rpcResponse.Result == RpcResponse.ResultType.Success)
            {
                // A success response with null ScanScheduleIds is taken to mean that every
                // candidate was deleted. Except also removes duplicate ids from the missing list.
                var deleted = new List<string>(rpcResponse.ScanScheduleIds ?? candidateIds);
                var missing = candidateIds.Except(deleted).ToList();
                return (deleted, missing);
            }

            // A non-success result falls through to the shared all-missing return below.
            this.logger.LogWarning(
                "DeleteJobsCommandHandler: DeleteScheduledScan RPC returned {Result}: {Message}",
                rpcResponse.Result,
                rpcResponse.ResponseMessage);
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, is logged here and turned into the
            // all-missing result.
            this.logger.LogError(ex,
                "DeleteJobsCommandHandler: DeleteScheduledScan threw for ids {Ids}.",
                string.Join(", ", candidateIds));
        }

        // Returns a copy of the candidates, so every id is reported as missing and none as
        // deleted.
        return ([], [.. candidateIds]);
    }
}
