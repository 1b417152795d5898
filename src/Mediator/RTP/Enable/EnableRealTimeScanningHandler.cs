/*
 * Enables real-time scanning for one storage repository. It either resumes the repository's
 * existing real-time scan or creates and configures a new one over the event bus. Handle looks up
 * the repository's real-time scan and branches: a scan with a known state goes to the restart
 * path, and anything else goes to the create path. Both paths resolve the workflow and then send
 * the configure RPC built by SendConfigureRtpScanEvent. The create path also validates storage and
 * workflow, fetches the service and publishes a create RPC first. If configuration or the
 * statistics write fails after creation, the new scan is removed through a delete command sent via
 * the mediator, and the checked failures come back as responses with a result type rather than as
 * exceptions.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events;
using Mddso.Common.Extensions;
using Mddso.Common.Logging;
using Mddso.Common.Services.Classes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Helpers.Workflows;
using Jalridex.Mddso.Api.Mediator.Scans.DeleteScans;
using System.Text.Json;
using jalridex.mdcs.common;
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;
using Jalridex.Mddso.Api.Dtos.Service;

namespace Jalridex.Mddso.Api.Mediator.RTP.Enable;

public class EnableRealTimeScanningHandler : IRequestHandler<EnableRealTimeScanningRequest, EnableRealTimeScanningResponse>
{
    private readonly IEventBusService _eventBusService;
    private readonly IServiceHelper _serviceHelper;
    private readonly IStorageClient _storageClient;
    private readonly IAuditLogger _auditLogger;
    private readonly IWorkflowResolver _workflowResolver;
    private readonly IScanAdvancedRepository _scanAdvancedRepository;
    private readonly IScanStatisticsRepository _statisticsRepository;
    /// <summary>
    /// Used only to send DeleteScansCommandRequest, which removes a scan just created on the bus
    /// when a later setup step fails.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Supplies the TenantId stamped on both the create and the configure events.
    /// </summary>
    private readonly IEventBusTenantProvider  _tenantProvider;
    private readonly ILogger<EnableRealTimeScanningHandler> _logger;

    public EnableRealTimeScanningHandler(IEventBusService eventBusService, IServiceHelper serviceHelper, IStorageClient storageClient, IAuditLogger auditLogger, IWorkflowResolver workflowResolver, IScanAdvancedRepository scanAdvancedRepository, IScanStatisticsRepository statisticsRepository, IMediator mediator, IEventBusTenantProvider tenantProvider, ILogger<EnableRealTimeScanningHandler> logger)
    {
        _eventBusService = eventBusService;
        _serviceHelper = serviceHelper;
        _storageClient = storageClient;
        _auditLogger = auditLogger;
        _scanAdvancedRepository = scanAdvancedRepository;
        _statisticsRepository = statisticsRepository;
        _workflowResolver = workflowResolver;
        _mediator = mediator;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    public async Task<EnableRealTimeScanningResponse> Handle(EnableRealTimeScanningRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        _logger.LogDebug("Attempting to enable real time scanning for {storage}:{repository}", request.StorageId, request.RepositoryId);

        cancellationToken.ThrowIfCancellationRequested();

        // When the scan is resumed, this scan's Id is reused as the scan to reconfigure.
        var  scan = await _scanAdvancedRepository.GetRealTimeScanForRepository(request.RepositoryId, cancellationToken);

        // A null scan, or a scan whose state is null, falls through to creating a new scan. Any
        // non-null state, including Started, goes to RestartRealTimeScan, which decides whether
        // resuming is allowed.
        return scan?.ScanningState is { } scanningState
            ? await RestartRealTimeScan(request, scanningState, scan?.Id, cancellationToken)
            : await CreateNewRtpScan(request, cancellationToken);
    }

    /// <summary>
    /// Order matters: storage and workflow are checked before any bus call. The scan is created
    /// before it is configured because the configure event needs the ScanId returned by the create
    /// RPC.
    /// </summary>
    private async Task<EnableRealTimeScanningResponse> CreateNewRtpScan(EnableRealTimeScanningRequest request, CancellationToken cancellationToken)
    {
        var storage = await _storageClient.GetStorageInfo(request.StorageId, cancellationToken);

        // A resolution failure is returned before storage validation runs, so a bad workflow id is
        // reported even when the storage is also missing.
        var workflowResolution = await _workflowResolver.ResolveOrCreateTemporary(request.WorkflowId, cancellationToken);

        if (!workflowResolution.IsResolved)
        {
            return WorkflowResolutionFailureResponse(request, workflowResolution);
        }

        var workflow = workflowResolution.Workflow;

        // Holds the first failing check's response; null means both storage and workflow passed.
        if (ValidateStorageAndWorkflow(storage, workflow, request) is {} validationFailResponse)
        {
            return validationFailResponse;
        }

        // Repositories are not requested (includeAllRepositories: false); only the service's
        // ProtocolType and Name are used below.
        var service = await _serviceHelper.GetService(storage, false, includeAllRepositories: false, cancellationToken: cancellationToken);

        if (service is null)
        {
            return new EnableRealTimeScanningResponse
            {
                RepositoryId = request.RepositoryId,
                RepositoryName = request.RepositoryName,
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = $"Could not create real time scan : service {storage.Name} not found!"
            };
        }

        // WorkflowId on the event is the resolved workflow's ScanConfigurationId, while
        // AdditionalProperties keeps the id as sent in the request, along with display names,
        // serialized to a JSON string. ScanPartition carries the repository id.
        var createRtpScanEvent = new CreateRtpScanEvent
        {
            TenantId = _tenantProvider.TenantId,
            WorkflowId = workflow.ScanConfigurationId,
            StorageId = request.StorageId,
            UserInfo = request.UserInfo,
            ScanPartition = request.RepositoryId,
            AdditionalProperties = JsonSerializer.Serialize(new AdditionalProperties
            {
                Connection = request.Connection,
                RepositoryId = request.RepositoryId,
                WorkflowId = request.WorkflowId,
                RepositoryName = request.RepositoryName,
                ProtocolType = service.ProtocolType.ToString(),
                ServiceName = service.Name,
                WorkflowName = workflow.Name
            })
        };

        // Priority is copied only when given, so an absent priority leaves the event's own default
        // in place.
        if (request.Priority is {} priority)
        {
            createRtpScanEvent.MessagePriority = priority;
        }

        var createRtpScanResponse = await _eventBusService.PublishRpc<CreateRtpScanEvent, CreateRtpScanRpcResponse>(createRtpScanEvent, cancellationToken);

        // Nothing is rolled back on a failed create; the RPC result is mapped to a handler result,
        // and its ScanId and message are passed through as they are.
        if (createRtpScanResponse.Result != RpcResponse.ResultType.Success)
        {
            _logger.LogError("Failed to enable real time scanning for {storageId}, repositoryId {repositoryId}: {ErrorMessage}", request.StorageId, request.RepositoryId, createRtpScanResponse.ResponseMessage);

            return new EnableRealTimeScanningResponse
            {
                RepositoryName = request.RepositoryName,
                RepositoryId = request.RepositoryId,
                ScanId = createRtpScanResponse.ScanId,
                ResponseMessage = createRtpScanResponse.ResponseMessage,
                Result = createRtpScanResponse.Result.ToHandlerResultType()
            };
        }

        // Configures the scan with the ScanId just returned, through the same call the restart
        // path uses with an existing id.
        var configureResponse = await SendConfigureRtpScanEvent(request, workflow, createRtpScanResponse.ScanId, cancellationToken);

        // If configuration fails here, the scan already created on the bus is deleted and no
        // statistics are written.
        if (configureResponse.Result != RpcResponse.ResultType.Success)
        {
            _logger.LogError("Could not configure RTP with id : {ScanId}. Deleting scan.", createRtpScanResponse.ScanId);
            await _mediator.Send(new DeleteScansCommandRequest
            {
                ScanIds = [createRtpScanResponse.ScanId],
                UserInfo = request.UserInfo
            }, cancellationToken);
            return new EnableRealTimeScanningResponse
            {
                RepositoryName = request.RepositoryName,
                RepositoryId = request.RepositoryId,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real-time scan could not be started."
            };
        }

        // The statistics entry shares the scan's id and starts empty, with only the start time
        // set, in UTC.
        var statisticsEmpty = new ScanStatistics
        {
            Id = createRtpScanResponse.ScanId,
            StartTime = DateTime.UtcNow
        };

        var stats = await _statisticsRepository.Create(statisticsEmpty, cancellationToken);

        // A null result from Create counts as a failed write, so the scan is deleted and no
        // configured scan is left without statistics.
        if (stats is null)
        {
            _logger.LogError("Could not create empty scan statistics for RTP with id : {ScanId}. Deleting scan.", createRtpScanResponse.ScanId);
            await _mediator.Send(new DeleteScansCommandRequest
            {
                ScanIds = [createRtpScanResponse.ScanId],
                UserInfo = request.UserInfo
            }, cancellationToken);
            return new EnableRealTimeScanningResponse
            {
                RepositoryId = request.RepositoryId,
                RepositoryName = request.RepositoryName,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = $"Failed to create scan statistics entry"
            };
        }

        _logger.LogDebug("Successfully enabled real time scanning for storageId {storageId}, repositoryId {repositoryId}", request.StorageId, request.RepositoryId);
        // The audit entry records the user name when UserInfo is present and null otherwise.
        await _auditLogger.Log(LogLevel.Debug, LogType.REAL_TIME_PROTECTION, request.UserInfo?.UserName, $"Enabled real time scanning for storageId {request.StorageId}, repositoryId {request.RepositoryId}", cancellationToken);

        // At this point the create RPC result is Success, so the mapped result and its message are
        // passed through.
        return new EnableRealTimeScanningResponse
        {
            RepositoryName = request.RepositoryName,
            RepositoryId = request.RepositoryId,
            ScanId = createRtpScanResponse.ScanId,
            ResponseMessage = createRtpScanResponse.ResponseMessage,
            Result = createRtpScanResponse.Result.ToHandlerResultType()
        };
    }

    /// <summary>
    /// Only a NotFound resolution status becomes NotFound; any other failure status maps to Error.
    /// The resolver's message is returned unchanged.
    /// </summary>
    private static EnableRealTimeScanningResponse WorkflowResolutionFailureResponse(EnableRealTimeScanningRequest request, WorkflowResolutionResult workflowResolution)
    {
        return new EnableRealTimeScanningResponse
        {
            RepositoryId = request.RepositoryId,
            RepositoryName = request.RepositoryName,
            Result = workflowResolution.Status == WorkflowResolutionStatus.NotFound ? HandlerResponse.ResultType.NotFound : HandlerResponse.ResultType.Error,
            ResponseMessage = workflowResolution.Message
        };
    }

    /// <summary>
    /// Storage is checked first, and the ?? runs the workflow check only when storage passed. So
    /// with both storage and workflow missing, the storage NotFound response is returned. Null
    /// means both checks passed.
    /// </summary>
    private static EnableRealTimeScanningResponse? ValidateStorageAndWorkflow(NewStorage? storage, Workflow? workflow, EnableRealTimeScanningRequest request)
    {
        return ValidateStorage(request, storage) ?? ValidateWorkflow(request, workflow, storage);
    }

    /// <summary>
    /// When called from ValidateStorageAndWorkflow, this runs only after ValidateStorage passed, so
    /// storage is non-null here. A present workflow is rejected only when the storage protocol is
    /// S3, and a missing workflow yields NotFound.
    /// </summary>
    private static EnableRealTimeScanningResponse? ValidateWorkflow(EnableRealTimeScanningRequest request, Workflow? workflow, NewStorage? storage)
    {
        if (workflow is not null)
        {
            return storage?.StorageType?.ProtocolType != StorageProtocolType.S3 ? null : new EnableRealTimeScanningResponse
            {
                RepositoryId = request.RepositoryId,
                RepositoryName = request.RepositoryName,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real Time Protection not enabled for this workflow type"
            };
        }

        return new EnableRealTimeScanningResponse
        {
            RepositoryId = request.RepositoryId,
            RepositoryName = request.RepositoryName,
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = "Workflow provided not found"
        };
    }

    /// <summary>
    /// Missing storage gives NotFound, and storage whose vendor type fails IsRtpEnabled gives
    /// Error. Null lets the request proceed.
    /// </summary>
    private static EnableRealTimeScanningResponse? ValidateStorage(EnableRealTimeScanningRequest request, NewStorage? storage)
    {
        if (storage is not null)
        {
            return storage.StorageType.VendorType.IsRtpEnabled() ? null :
                new EnableRealTimeScanningResponse
                {
                    RepositoryId = request.RepositoryId,
                    RepositoryName = request.RepositoryName,
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Can't enable real-time protection for this type of storage"
                };
        }

        return new EnableRealTimeScanningResponse
        {
            RepositoryId = request.RepositoryId,
            RepositoryName = request.RepositoryName,
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = "Couldn't enable real-time protection : storage not found"
        };
    }

    /// <summary>
    /// Resume path for a repository that already has a real-time scan with a known state.
    /// </summary>
    private async Task<EnableRealTimeScanningResponse> RestartRealTimeScan(EnableRealTimeScanningRequest request, ScanningState scanningState, string? existingScanId, CancellationToken cancellationToken)
    {
        // An already started scan is refused as Error, but its id is still returned so the caller
        // can find it.
        if (scanningState == ScanningState.Started)
        {
            return new EnableRealTimeScanningResponse
            {
                RepositoryId = request.RepositoryId,
                RepositoryName = request.RepositoryName,
                ScanId = existingScanId,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real-time scan already activated for this storage and repository"
            };
        }

        // Unlike the create path, storage, service and vendor type are not looked up here; only
        // the workflow is resolved before the existing scan is reconfigured.
        var workflowResolution = await _workflowResolver.ResolveOrCreateTemporary(request.WorkflowId, cancellationToken);
        if (!workflowResolution.IsResolved)
        {
            return WorkflowResolutionFailureResponse(request, workflowResolution);
        }

        var workflow = workflowResolution.Workflow;

        var configureResponse = await SendConfigureRtpScanEvent(request, workflow, existingScanId, cancellationToken);

        // Nothing is deleted on failure, because the scan existed before this request.
        if (configureResponse.Result != RpcResponse.ResultType.Success)
        {
            return new EnableRealTimeScanningResponse
            {
                RepositoryName = request.RepositoryName,
                RepositoryId = request.RepositoryId,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real-time scan could not be restarted."
            };
        }

        _logger.LogDebug("Real time scanning for {storageId}, repositoryId {repositoryId} resumed", request.StorageId, request.RepositoryId);
        await _auditLogger.Log(LogLevel.Debug, LogType.REAL_TIME_PROTECTION, request.UserInfo?.UserName, $"Resumed real time scanning for storageId {request.StorageId}, repositoryId {request.RepositoryId}", cancellationToken);

        // Success is set directly here rather than mapped, because the configure RPC has already
        // succeeded.
        return new EnableRealTimeScanningResponse
        {
            RepositoryId = request.RepositoryId,
            RepositoryName = request.RepositoryName,
            ScanId = existingScanId,
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Real-time scan resumed successfully"
        };
    }

    /// <summary>
    /// Builds and publishes the configure RPC shared by both paths. scanId is the new scan's id
    /// when creating and the existing scan's id when resuming. The task is returned unawaited, so
    /// callers must await it.
    /// </summary>
    private Task<ConfigureRtpScanRpcResponse> SendConfigureRtpScanEvent(EnableRealTimeScanningRequest  request, Workflow workflow, string? scanId, CancellationToken cancellationToken)
    {
        var configureRtpScanEvent = new ConfigureRtpScanEvent
        {
            TenantId = _tenantProvider.TenantId,
            UserInfo = request.UserInfo,
            StorageId = request.StorageId,
            ScanId = scanId,
            Name = request.Name,
            WorkflowId = workflow.ScanConfigurationId,
            ScanPartition = request.RepositoryId,
            ScanConfigDto = new ScanConfigDto()
            {
                RealTimeScanConfig = new RealTimeScanConfigDto()
                {
                    HandlingType = RealTimeHandlingTypeDto.Scan,
                    IsEnabled = true,
                }
            },
            MdssBaseUrl = null
        };

        // As with the create event, priority is set only when the request carries one.
        if (request.Priority is {} priority)
        {
            configureRtpScanEvent.MessagePriority = priority;
        }

        return _eventBusService.PublishRpc<ConfigureRtpScanEvent, ConfigureRtpScanRpcResponse>(configureRtpScanEvent, cancellationToken);
    }
}
