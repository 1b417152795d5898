/*
 * Turns a scan-start request into one or more StartScanEvent RPCs and returns the scan IDs from
 * their responses. HandleReferences walks the repository references and calls
 * HandleSingleReference for each in turn. HandleArtifactOrPackage sends a single event with a
 * real-time scan configuration. Both single-call methods catch every exception, add a message to
 * the caller's failedOperations list and return null, leaving the caller to report the failure.
 * When the workflow asks for cross-domain transfer, a transmission ID is created and registered
 * with the transfer tracker before the event is sent.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public class ScanReferenceHelper : IScanReferenceHelper
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ICrossDomainTransferTracker _transferTracker;
    private readonly ILogger<ScanReferenceHelper> _logger;
    
    public ScanReferenceHelper(
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        ICrossDomainTransferTracker transferTracker,
        ILogger<ScanReferenceHelper> logger)
    {
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _transferTracker = transferTracker;
        _logger = logger;
    }
    
    public async Task<IEnumerable<string?>> HandleReferences(
        UserInfo userInfo,
        StartScanCommandRequest startScanDto,
        List<string> repoReferences,
        Workflow workflow,
        List<string> failedOperations,
        CancellationToken cancellationToken)
    {
        // An empty list throws ScanControllerException. ScanHelper avoids this by calling
        // HandleSingleReference with null when it has no references.
        if (repoReferences.Count == 0)
        {
            _logger.LogError(
                "ProcessReferences was called with no tags or branches ! this is not allowed, because discovery will fail !");
            throw new ScanControllerException("No tags or branches where provided for start scan ! Discovery will fail !");
        }

        List<string?> scanIdList = [];

        // References are processed one at a time, each RPC awaited before the next starts.
        foreach (var repoReference in repoReferences)
        {
            var scanId =
                await HandleSingleReference(userInfo, startScanDto, repoReference, workflow, failedOperations, cancellationToken);

            // Failed references are dropped rather than stored as null, so the result can be
            // shorter than the input and its positions need not match repoReferences. An empty but
            // non-null ID is still kept.
            if (scanId == null)
            {
                _logger.LogError("Failed to start scan with Reference: {Reference}",
                    repoReference);
            }
            else
            {
                scanIdList.Add(scanId);
            }
        }

        return scanIdList;
    }

    public async Task<string?> HandleSingleReference(
        UserInfo userInfo,
        StartScanCommandRequest startScanDto,
        string repoReference,
        Workflow workflow,
        List<string> failedOperations,
        CancellationToken cancellationToken)
    {
        // Used only in failure messages, for example "reference: main". With a null reference it
        // becomes "reference: ".
        var operationType = "reference: " + repoReference;
        try
        {
            // Setup operation
            var additionalProps = startScanDto.AdditionalProperties;

            if (workflow.CrossDomainTransfer)
            {
                // CreateVersion7 gives a time-ordered GUID. The same ID goes into the properties
                // serialized into the event and keys the tracker status, which ties the transfer
                // to this scan.
                var transmissionId = Guid.CreateVersion7().ToString();
                additionalProps.TransmissionId = transmissionId;

                var context = new CrossDomainLogContext
                {
                    TransmissionId = transmissionId,
                    StorageId = startScanDto.StorageId,
                    StorageName = startScanDto.StorageName,
                    RepositoryName = startScanDto.RepositoryName,
                    Reference = repoReference
                };
                
                // The status and log entry are written before the RPC. If either throws, the catch
                // below records a failure and no event is sent.
                await _transferTracker.InitializeStatus(transmissionId, new CrossDomainTransferStatus
                {
                    Step = CrossDomainLogStep.AwaitingUpload, ChunkSize = 0, Size = 0, ChunksTotal = 0, ChunksDone = 0
                }, cancellationToken);
                await _transferTracker.LogOngoing(context, CrossDomainLogStep.AwaitingUpload, cancellationToken);
            }

            // The additional properties, including any transmission ID set above, travel as a JSON
            // string. The scan configuration is left empty for reference scans.
            var startScanEvent = new StartScanEvent
            {
                TenantId = _tenantProvider.TenantId,
                StorageId = startScanDto.StorageId,
                ScanType = startScanDto.ScanType,
                WorkflowId = workflow.ScanConfigurationId,
                ScanScheduleId = null,
                UserInfo = userInfo,
                ScanConfigDto = new ScanConfigDto(),
                Name = startScanDto.Name,
                MdssBaseUrl = null,
                ScanPartition = null,
                AdditionalProperties = JsonSerializer.Serialize(additionalProps),
            };

            // Without a priority, the event keeps its default MessagePriority.
            if (startScanDto.Priority.HasValue)
            {
                startScanEvent.MessagePriority = startScanDto.Priority.Value;
            }

            // Send the start scan event
            var response = await _eventBusService.PublishRpc<StartScanEvent, StartScanRpcResponse>(
                startScanEvent, cancellationToken);

            _logger.LogDebug("StartScan event successfully sent");

            _logger.LogInformation(
                "StartScan operation successful with Scan ID: {ScanId}",
                response.ScanId);

            return response.ScanId;
        }
        catch (Exception ex)
        {
            // Catches everything, including OperationCanceledException from the RPC, so a
            // cancellation here is reported as a failed operation and a null result instead of
            // being thrown.
            _logger.LogError(ex, "RPC operation failed for {OperationType} : {Reference}", operationType,
                repoReference);
            // The list is shared with the caller, so one entry per failed reference accumulates
            // across a HandleReferences loop.
            failedOperations.Add($"Failed operation for {operationType}");
        }

        return null;
    }

    public async Task<string?> HandleArtifactOrPackage(
            UserInfo userInfo,
            StartScanCommandRequest startScanDto,
            Workflow workflow,
            List<string> failedOperations,
            CancellationToken cancellationToken)
    {
        // A null ScanTargetPath labels the operation by repository name; otherwise it is labelled
        // by the target path.
        var operationType = startScanDto.ScanTargetPath == null ?
                "artifacts : " + startScanDto.RepositoryName :
                "artifact : " + startScanDto.ScanTargetPath;
        // Unlike the reference path, this event enables real-time scanning with the
        // SaveToDefaultQueue handling type, and no cross-domain transfer setup is done.
        try
        {
            // Setup operation
            var startScanEvent = new StartScanEvent
            {
                TenantId = _tenantProvider.TenantId,
                StorageId = startScanDto.StorageId,
                ScanType = startScanDto.ScanType,
                WorkflowId = workflow.ScanConfigurationId,
                ScanScheduleId = null,
                UserInfo = userInfo,
                ScanConfigDto = new ScanConfigDto
                {
                    RealTimeScanConfig = new RealTimeScanConfigDto
                    {
                        HandlingType = RealTimeHandlingTypeDto.SaveToDefaultQueue,
                        IsEnabled = true 
                    }
                },
                Name = startScanDto.Name,
                AdditionalProperties = JsonSerializer.Serialize(startScanDto.AdditionalProperties),
            };

            if (startScanDto.Priority.HasValue)
            {
                startScanEvent.MessagePriority = startScanDto.Priority.Value;
            }

            // Send the start scan event
            var response = await _eventBusService.PublishRpc<StartScanEvent, StartScanRpcResponse>(
                startScanEvent, cancellationToken);

            _logger.LogDebug("StartScan event successfully sent");

            // The ID is returned as received. A null or blank ID is not checked here but is logged
            // by ScanHelper.
            return response.ScanId;
        }
        catch (Exception ex)
        {
            // Logs the target path when present, else the repository name.
            _logger.LogError(ex,
                "RPC operation failed for {OperationType} : {ScanTargetPathOrRepository}",
                operationType,
                startScanDto.ScanTargetPath ?? startScanDto.RepositoryName);
            failedOperations.Add($"Failed operation for {operationType}");
        }

        return null;
    }
}
