/*
 * Turns an incoming webhook call for a workflow and storage service into a scan.
 * ProcessScanRequest loads the workflow and storage and acknowledges test webhooks early. It then
 * reads the storage account's credentials from a cache and sends the raw body over the event bus
 * as an RPC, which returns repository metadata. If that repository already has a real-time scan
 * that is active or initializing, the event is handed to that scan; otherwise an instant scan is
 * started through the mediator. Exceptions raised during processing are caught and returned as
 * failure responses.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Logging;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using MediatR;
using Jalridex.Mddso.Api.Dtos.Scan.Type;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Helpers.Webhook;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Microsoft.Extensions.Logging;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Text.Json;
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using Mddso.Common.Events.WebHooks;
using jalridex.mdss.caching;
using ProtocolType = Mddso.Common.Models.ProtocolType;

namespace Jalridex.Mddso.Api.Mediator.Scans.EventScan;
/// <summary>
/// All collaborators are primary-constructor parameters, captured once per handler instance and
/// shared by every private method below.
/// </summary>
public class EventTriggeredScanHandler(ILogger<EventTriggeredScanHandler> logger, IWorkflowRepository workflowRepository, IStorageClient storageClient, IMediator mediator, IAuditLogger auditLogger, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider, IScanRepository scanRepository, IScanAdvancedRepository scanAdvancedRepository, IReadCachedProvider<AccountDto> accountCachedProvider) : IRequestHandler<EventTriggeredScanRequest, EventTriggeredScanResponse>
{
    /// <summary>
    /// The header is only written to the debug log. The workflow ID, service ID, user and body go
    /// on to ProcessScanRequest.
    /// </summary>
    public async Task<EventTriggeredScanResponse> Handle(EventTriggeredScanRequest request, CancellationToken cancellationToken)
    {
        logger.LogDebug("Received an authenticated event trigger scan request with following header:\n{RequestHeader}", request.HttpPostHeader);
        return await ProcessScanRequest(request.WorkflowId, request.ServiceId, request.UserInfo, request.HttpPostBody, cancellationToken);
    }

    private async Task<EventTriggeredScanResponse> ProcessScanRequest(string workflowId, string serviceId, UserInfo userInfo, string httpPostBody, CancellationToken cancellationToken = default)
    {
        try
        {
            // The lookup uses the workflow ID alone, so serviceId only shows up in the failure
            // message.
            var workflow = await GetValidatedWorkflow(workflowId, serviceId, cancellationToken);
            if (workflow == null)
            {
                return EventTriggeredScanResponse.Failure(
                    $"Invalid workflow with ID: \"{workflowId}\" or serviceId: \"{serviceId}\"");
            }

            var storage = await GetValidatedStorage(serviceId, cancellationToken);
            if (storage == null)
            {
                return EventTriggeredScanResponse.Failure($"Invalid serviceId: \"{serviceId}\" in workflow \"{workflow.Name}\"");
            }
            
            // Test webhooks return success before credentials are read or the metadata RPC is
            // sent, so they never reach the scan logic.
            if (TestWebhookHelper.IsTestWebhook(storage, httpPostBody, logger))
            {
                logger.LogDebug("Test webhook event received for storage: {StorageName}", storage.Name);
                return EventTriggeredScanResponse.Success();    
            }

            // Credentials come from the cached account record. A missing account or empty
            // credentials stops processing, because the metadata RPC below needs them.
            var account = await accountCachedProvider.GetById(storage.AccountId, cancellationToken);
            if (account is null || string.IsNullOrEmpty(account.Credentials))
            {
                logger.LogError("Could not fetch credentials for storage with Id: {ServiceId}", storage.Id);
                return EventTriggeredScanResponse.Failure("Could not fetch credentials for storage with Id: " + storage.Id);
            }

            var scanDetailsResponse = await FetchScanDetails(httpPostBody, userInfo, storage, account.Credentials, cancellationToken);
            // The pattern is true in three cases: the response itself is null (through ?.), its
            // Result is null, or its Result is Error. The message falls back to fixed text when
            // there is no response at all.
            if (scanDetailsResponse?.Result is null or RpcResponse.ResultType.Error)
            {
                var errorMsg = $"Error while FetchScanDetails: {scanDetailsResponse?.ResponseMessage ?? "No response received from microservice"} for vendor: {storage.StorageType.VendorType}";

                return EventTriggeredScanResponse.Failure(errorMsg);
            }

            // Metadata without a repository ID is acknowledged as success and starts nothing.
            if (scanDetailsResponse.RepositoryId == null)
            {
                return EventTriggeredScanResponse.Success();
            }
            
            // Because a null ID was already handled above, this only rejects an empty or
            // whitespace repository ID.
            var isRepoValid = ValidateRepository(scanDetailsResponse, workflow, storage);
            if (!isRepoValid)
            {
                return EventTriggeredScanResponse.Failure($"Repository with events reference not part of any workflow for {storage.StorageType.VendorType}");
            }
            
            logger.LogDebug("Attempting to start a scan for {StorageType} type event (http body:{Body}):", scanDetailsResponse.StorageType, httpPostBody);
            
            // This picks the path. For example, if the repository has a real-time scan in the
            // Initializing state, the event goes to StartRtpScan. If the scan is stopped or there
            // is none, a new instant scan is started. Both paths return a
            // StartScanCommandResponse, so one evaluation covers either.
            var hasActiveRtpScan = await HasActiveRtpScan(scanDetailsResponse.RepositoryId, cancellationToken);
            var startScanResponse = hasActiveRtpScan
                ? await StartRtpScan(userInfo, storage, scanDetailsResponse, cancellationToken)
                : await StartScan(workflowId, serviceId, userInfo, storage, scanDetailsResponse, cancellationToken);

            logger.LogDebug("Started {StorageType} type event based scan, With following StartScan response:\n{StartScanResponse}", scanDetailsResponse.StorageType, JsonSerializer.Serialize(startScanResponse));
            
            return EvaluateStartScanResponse(startScanResponse, storage);
        }
        catch (Exception ex)
        {
            // The exception message is copied into the failure response, so the caller sees the
            // cause rather than a thrown error.
            logger.LogError(ex, "Error handling scan event for ID: {WorkflowId}/{ServiceId}", workflowId, serviceId);
            return EventTriggeredScanResponse.Failure("Unexpected error occurred while handling scan event: " + ex.Message);
        }
    }

    /// <summary>
    /// The checks run in order. An Error result with a non-empty message fails with that message.
    /// Otherwise a null or empty ScanIds fails with a generic vendor message. For example, an Error
    /// result with an empty message and ScanIds [] gives "Failed to start the scan for" plus the
    /// vendor. A null response also reaches the generic failure.
    /// </summary>
    private static EventTriggeredScanResponse EvaluateStartScanResponse(StartScanCommandResponse startScanResponse, NewStorage storage)
    {
        if (startScanResponse?.Result == HandlerResponse.ResultType.Error && !string.IsNullOrEmpty(startScanResponse.ResponseMessage))
        {
            return EventTriggeredScanResponse.Failure(startScanResponse.ResponseMessage);
        }
        if (startScanResponse?.ScanIds is null || !startScanResponse.ScanIds.Any())
        {
            return EventTriggeredScanResponse.Failure($"Failed to start the scan for {storage.StorageType.VendorType}");
        }
        return EventTriggeredScanResponse.Success();
    }

    /// <summary>
    /// This is a plain repository lookup; a null result passes straight through to the caller's
    /// check.
    /// </summary>
    private async Task<Workflow?> GetValidatedWorkflow(string workflowId, string serviceId, CancellationToken cancellationToken)
    {
        var workflow = await workflowRepository.GetById(workflowId, cancellationToken);
        return workflow;
    }

    /// <summary>
    /// The storage is looked up by service ID, and null passes through to the caller's check.
    /// </summary>
    private async Task<NewStorage?> GetValidatedStorage(string serviceId, CancellationToken cancellationToken)
    {
        var storage = await storageClient.GetStorageInfo(serviceId, cancellationToken);
        return storage;
    }

    /// <summary>
    /// The tenant comes from the event-bus tenant provider, and the raw body and credentials are
    /// sent unchanged. The caller treats a null reply the same as an Error result.
    /// </summary>
    private async Task<ExtractScanMetadataResponse> FetchScanDetails(string httpPostBody, UserInfo userInfo, NewStorage storage, string credentials, CancellationToken cancellationToken = default)
    {
        var extractScanMetadataRequest = new ExtractScanMetadataRequest
        {
            TenantId = tenantProvider.TenantId,
            UserInfo = userInfo,
            StorageVendor = storage.StorageType.VendorType,
            Payload = httpPostBody,
            StorageCredentials = credentials,
            StorageName = storage.Name
        };

        var scanDetailsResponse = await eventBusService.PublishRpc<ExtractScanMetadataRequest, ExtractScanMetadataResponse>(extractScanMetadataRequest, cancellationToken);
        return scanDetailsResponse;
    }

    /// <summary>
    /// The only rule checked is a non-blank repository ID; the workflow and storage do not affect
    /// the result.
    /// </summary>
    private static bool ValidateRepository(ExtractScanMetadataResponse scanDetailsResponse, Workflow workflow, NewStorage storage)
    {
        return !string.IsNullOrWhiteSpace(scanDetailsResponse.RepositoryId);
    }

    /// <summary>
    /// This builds an Instant scan command from the extracted metadata, sends it through the
    /// mediator, and writes an audit entry whether the command succeeded or failed.
    /// </summary>
    private async Task<StartScanCommandResponse> StartScan(
        string workflowId,
        string serviceId,
        UserInfo userInfo,
        NewStorage storage,
        ExtractScanMetadataResponse scanDetailsResponse,
        CancellationToken cancellationToken)
    {
        var request = new StartScanCommandRequest
        {
            StorageId = serviceId,
            StorageName = storage.Name,
            UserInfo = new UserInfo
            {
                UserName = userInfo.UserName ?? "",
                UserId = userInfo.UserId ?? ""
            },
            ProtocolType = storage.StorageType.ProtocolType,
            RepositoryId = scanDetailsResponse.RepositoryId,
            RepositoryName = scanDetailsResponse.RepositoryName,
            WorkflowId = workflowId,
            ScanType = ScanTypeDto.Instant,
            Connection = scanDetailsResponse.Connection,
            Organization = scanDetailsResponse.Organization,
            PackageType = scanDetailsResponse.PackageType,
            RepositoryReference = [scanDetailsResponse.ReferenceName],
            RepositoryType = scanDetailsResponse.RepositoryType,
            ScanTargetPath = scanDetailsResponse.ScanTargetPath,
        };

        logger.LogDebug("Sending {StorageType} start scan command with following parameters:\n{StartScanCommand}", scanDetailsResponse.StorageType, JsonSerializer.Serialize(request));
        
        var response = await mediator.Send(request, cancellationToken);

        // Any result other than Success counts as a failure for logging and auditing. The response
        // itself is returned unchanged, so EvaluateStartScanResponse makes the final decision.
        if (response.Result is not HandlerResponse.ResultType.Success)
        {
            logger.LogError(
                "Failed to start event based scan for: {StorageName}/{RepositoryName}::{ReferenceName} with error: {ErrorMsg}",
                storage.Name,
                scanDetailsResponse.RepositoryName,
                scanDetailsResponse.ReferenceName,
                response.ResponseMessage);
            await auditLogger.Log(LogLevel.Error, LogType.ScanScheduled,
                userInfo.UserName, $"Failed to start scanning: {request.StorageName}/{scanDetailsResponse.RepositoryName}:{scanDetailsResponse.ReferenceName}",
                cancellationToken);
        }
        else
        {
            await auditLogger.Log(LogLevel.Information, LogType.ScanScheduled,
                userInfo.UserName, $"Started scanning {request.StorageName}/{scanDetailsResponse.RepositoryName}:{scanDetailsResponse.ReferenceName} at {DateTime.UtcNow}",
                cancellationToken);
        }

        return response;
    }
    
    /// <summary>
    /// This is true only when a real-time scan exists for the repository in the Active or
    /// Initializing state. An empty ID returns false without a query, and a missing scan also gives
    /// false.
    /// </summary>
    private async Task<bool> HasActiveRtpScan(string repositoryId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(repositoryId)) return false;

        var rtpScan = await scanAdvancedRepository.GetRealTimeScanForRepository(repositoryId, cancellationToken);
        return rtpScan?.ScanningState is ScanningState.Active or ScanningState.Initializing;
    }

    private async Task<StartScanCommandResponse> StartRtpScan(
        UserInfo userInfo,
        NewStorage storage,
        ExtractScanMetadataResponse scanDetailsResponse,
        CancellationToken cancellationToken)
    {
        // The scan is fetched again, this time filtered by storage ID, RealTime type and
        // repository. The earlier check was keyed on the repository alone, so this read can find
        // nothing, or a different state, for this storage.
        var rtpScan = await scanRepository.GetOneByScanTypeStorageAndRepositoryId(storage.Id, ScanType.RealTime, scanDetailsResponse.RepositoryId, cancellationToken);
        if (rtpScan is null)
        {
            logger.LogError("Real-time scan not activated for storage {StorageName}: {RepositoryName}", storage.Name,
                scanDetailsResponse.RepositoryName);
            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real-time scan not activated for storage and repository"        
            };    
        }
        
        // The state is checked again because it can change between the earlier check and this
        // read.
        if (rtpScan.ScanningState is not (ScanningState.Active or ScanningState.Initializing))
        {
            logger.LogDebug("Webhook event received for {scanningState} RTP scan {scanId}", rtpScan.ScanningState.ToString(), rtpScan.Id);
            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Real-time scan is stopped for this repository"        
            };
        }

        // The whole metadata response is serialized as the discovery information and tagged as a
        // WebHook discovery on the existing scan's ID. No new scan is created.
        var notifiableWebHookDiscoveryObject = new WebHookDiscoveryObjectEvent
        {
            TenantId = tenantProvider.TenantId,
            ScanId = rtpScan.Id,
            DiscoveryInformation = new ObjectDiscoveryInformation(JsonSerializer.Serialize(scanDetailsResponse))
            {
                StorageProtocolType = storage.StorageType.ProtocolType,
                ObjectDiscoveryType = ObjectDiscoveryType.WebHook
            }
        };

        // Unlike the metadata step, this uses Publish and reads no reply back.
        await eventBusService.Publish(notifiableWebHookDiscoveryObject, cancellationToken);
        await auditLogger.Log(LogLevel.Debug, LogType.ScanScheduled,
            userInfo.UserName, $"Started scanning {storage.Name}/{scanDetailsResponse.RepositoryName}:{scanDetailsResponse.ReferenceName} at {DateTime.UtcNow}",
            cancellationToken);

        // Returning the real-time scan's ID in ScanIds makes EvaluateStartScanResponse report
        // success.
        return new StartScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Real-time scan started successfully",
            ScanIds = [rtpScan.Id]
        };
    }
}
