/*
 * Cancels a job by id and chooses the route by what the scan repository returns for it. A
 * real-time scan is removed by sending DeleteRealTimeScanRequest through the mediator. Any other
 * scan that is found gets a StopScanEvent published and is reported with status Cancelling, since
 * only the request has been sent. An id the repository does not know is tried as a scheduled scan
 * over an event-bus RPC. Both event-bus messages take the tenant id from the tenant provider.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StopScan;
using Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;
using Jalridex.Mddso.Api.Mediator.RTP.Delete;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.CancelJob;

internal sealed class CancelJobCommandHandler : IRequestHandler<CancelJobCommandRequest, CancelJobCommandResponse>
{
    private readonly IScanAdvancedRepository scanAdvancedRepository;
    private readonly IMediator mediator;
    private readonly IEventBusService eventBusService;
    private readonly IEventBusTenantProvider tenantProvider;
    private readonly ILogger<CancelJobCommandHandler> logger;

    public CancelJobCommandHandler(
        IScanAdvancedRepository scanAdvancedRepository,
        IMediator mediator,
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        ILogger<CancelJobCommandHandler> logger
        )
    {
        this.scanAdvancedRepository = scanAdvancedRepository;
        this.mediator = mediator;
        this.eventBusService = eventBusService;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }

    public async Task<CancelJobCommandResponse> Handle(CancelJobCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // GetScansByIds takes a collection, so the id is wrapped in a one-element collection
        // expression and only the first match is used.
        var definitions = await scanAdvancedRepository.GetScansByIds([request.JobId], cancellationToken);
        var actual = definitions.FirstOrDefault();
        if (actual == null)
        {
            // An id unknown to the scan repository may still name a schedule, so the lookup falls
            // through to the scheduled path instead of returning NotFound here.
            return await TryCancelScheduledJob(request.JobId, cancellationToken);
        }
        var triggerType = MapTriggerType(actual.ScanType);

        if (actual.ScanType == ScanType.RealTime)
        {
            // Forwards ForceDelete false and the caller's UserInfo. StorageId and RepositoryId
            // come from the scan record's StorageId and ScanPartition.
            var deleteResult = await mediator.Send(new DeleteRealTimeScanRequest
            {
                StorageId = actual.StorageId,
                RepositoryId = actual.ScanPartition,
                ForceDelete = false,
                UserInfo = request.UserInfo
            }, cancellationToken);

            // A failed real-time delete is passed back with its Result, message and key unchanged,
            // and with no Status set.
            if (deleteResult.Result != HandlerResponse.ResultType.Success)
            {
                logger.LogError(
                    "CancelJobCommandHandler: DeleteRealTimeScan failed for job {JobId}: {Message}",
                    request.JobId,
                    deleteResult.ResponseMessage);

                return new CancelJobCommandResponse
                {
                    JobId = request.JobId,
                    TriggerType = triggerType,
                    Result = deleteResult.Result,
                    ResponseMessage = deleteResult.ResponseMessage,
                    ResponseKey = deleteResult.ResponseKey
                };
            }
        }
        else
        {
            // Publish returns no outcome, so the Success below means only that the stop was
            // requested, not that the scan has ended.
            await eventBusService.Publish(new StopScanEvent 
            { 
                TenantId = tenantProvider.TenantId,
                ScanId = request.JobId, 
                UserInfo = request.UserInfo }, 
                cancellationToken);
        }

        return new CancelJobCommandResponse
        {
            JobId = request.JobId,
            TriggerType = triggerType,
            Status = "Cancelling",
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Job cancellation requested",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    /// <summary>
    /// Deletes the id as a scheduled scan through a request-reply call on the event bus. Only a
    /// Success RPC result counts. A non-success result is logged with its message, and a thrown
    /// exception is logged with the exception. Both then fall through to the same NotFound
    /// response.
    /// </summary>
    private async Task<CancelJobCommandResponse> TryCancelScheduledJob(string jobId, CancellationToken cancellationToken)
    {
        try
        {
            var rpcResponse = await eventBusService.PublishRpc<DeleteScheduledScanEvent, RemoveScanSchedulesEventRpcResponse>(new DeleteScheduledScanEvent
            {
                TenantId = tenantProvider.TenantId,
                ScheduledScanIds = [jobId]
            }, cancellationToken);

            if (rpcResponse.Result == RpcResponse.ResultType.Success)
            {
                return new CancelJobCommandResponse
                {
                    JobId = jobId,
                    TriggerType = JobTriggerType.Scheduled,
                    Status = "Cancelled",
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = "Scheduled job cancelled",
                    ResponseKey = "REST_API_MSG_SUCCESS"
                };
            }
            logger.LogError(
                "CancelJobCommandHandler: DeleteScheduledScan failed for job {JobId}: {Message}",
                jobId,
                rpcResponse.ResponseMessage);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CancelJobCommandHandler: DeleteScheduledScan threw for job {JobId}.", jobId);
        }
        return new CancelJobCommandResponse
        {
            JobId = jobId,
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = $"Job '{jobId}' not found.",
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
        };
    }

    /// <summary>
    /// Maps the stored scan type to the trigger type reported to callers; any value other than the
    /// three listed falls back to ScanNow.
    /// </summary>
    private static JobTriggerType MapTriggerType(ScanType scanType)
    {
        return scanType switch
        {
            ScanType.ScanNow => JobTriggerType.ScanNow,
            ScanType.Scheduled => JobTriggerType.Scheduled,
            ScanType.RealTime => JobTriggerType.RealTime,
            _ => JobTriggerType.ScanNow
        };
    }
}
