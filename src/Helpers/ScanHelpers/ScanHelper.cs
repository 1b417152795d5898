/*
 * Starts scans for a request and turns the outcome into a ScanResponse. Reference scans take one
 * of two paths: an empty reference list makes a single call with a null reference, and a non-empty
 * list goes through ProcessReferences. Artifact scans make one call to HandleArtifactOrPackage.
 * Every path passes the same failedOperations list to the reference helper and ends in
 * CreateReferencesResponse. That method decides success only from blank entries in the collected
 * ID list.
 */
using Mddso.Common.Data.Entities;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public class ScanHelper : IScanHelper
{
    private readonly ILogger<ScanHelper> _logger;
    /// <summary>
    /// Issues every start-scan RPC made by this class and receives the failedOperations list on
    /// each call.
    /// </summary>
    private readonly IScanReferenceHelper _scanTagBranchHelper;

    public ScanHelper(
        ILogger<ScanHelper> logger
    , IScanReferenceHelper scanTagBranchHelper)
    {
        _logger = logger;
        _scanTagBranchHelper = scanTagBranchHelper;
    }

    public async Task<ScanResponse> HandleScanReferences(StartScanCommandRequest request, List<string> referencesToScan,
        Workflow workflow, CancellationToken cancellationToken)
    {
        
        // Throws OperationCanceledException if the token is already cancelled, before any scan is
        // started.
        cancellationToken.ThrowIfCancellationRequested();
        
        // Collected across the helper calls and returned as is in the response, whatever the
        // Result turns out to be.
        List<string> failedOperations = [];

        List<string?> scanIdList;
        // An empty list still starts one scan, passing null as the reference.
        if (referencesToScan.Count == 0)
        {
            scanIdList = [];

            var scanId = await _scanTagBranchHelper.HandleSingleReference(request.UserInfo, request, null, workflow, failedOperations,cancellationToken);
            // A blank ID is logged and left out, so the list stays empty. CreateReferencesResponse
            // then finds no blank entry and reports Success with an empty ScanIdList, and any
            // failure shows only in FailedOperations.
            if (string.IsNullOrWhiteSpace(scanId))
            {
                _logger.LogWarning(
                    "Unexpected empty scanId was returned by StartScan with no tags or branches for serviceID:{ServiceId} and repositoryId:{RepositoryId}",
                    request.StorageId, request.RepositoryId);
            }
            else
            {
                scanIdList.Add(scanId);
            }
        }
        else
        {
            scanIdList =
                await ProcessReferences(request, referencesToScan, workflow, failedOperations, cancellationToken);
        }

        return CreateReferencesResponse(scanIdList, failedOperations);
    }

    private async Task<List<string?>> ProcessReferences(StartScanCommandRequest request, List<string> referencesToScan,
        Workflow workflow, List<string> failedOperations, CancellationToken cancellationToken)
    {
        var scanIdArray =
            await _scanTagBranchHelper.HandleReferences(request.UserInfo, request, referencesToScan, workflow,
                failedOperations,cancellationToken);
        // Nulls become empty strings so that the blank check below and in CreateReferencesResponse
        // catches them. For example, ["a", null] becomes ["a", ""], which yields an Error response
        // that still lists both entries.
        var scanIdList = scanIdArray.Select(id => id ?? "").ToList();
        if (scanIdList.Any(string.IsNullOrWhiteSpace))
        {
            _logger.LogWarning(
                "Unexpected empty scanId was returned by ProcessTagsAndBranches: - ScanId's in the list: {ScanIds}! - For following serviceID: {ServiceId} with repositoryID: {RepositoryId} - With following References:{References}",
                string.Join(", ", scanIdList), request.StorageId, request.RepositoryId,
                string.Join(", ", referencesToScan));
        }

        return scanIdList;
    }

    private static ScanResponse CreateReferencesResponse(List<string?> scanIdList, List<string> failedOperations)
    {
        // Success only when no entry is null, empty or whitespace, and an empty list passes. Both
        // branches carry the same IDs and failures and differ only in Result, ResponseKey and
        // ResponseMessage.
        return !scanIdList.Any(string.IsNullOrWhiteSpace)
            ? new ScanResponse
            {
                Result = ScanResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "References operation successful",
                ScanIdList = scanIdList,
                FailedOperations = failedOperations
            }
            : new ScanResponse
            {
                Result = ScanResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "References operation has failed",
                ScanIdList = scanIdList,
                FailedOperations = failedOperations
            };
    }

    public void GetReferencesFromWorkflow(StartScanCommandRequest request, List<string> referencesToScan,
        Workflow workflow)
    {
        // Never reads the workflow or changes referencesToScan. A non-empty list returns at once,
        // and an empty one is only logged at debug level.
        if (referencesToScan.Count != 0)
        {
            return;
        }

        _logger.LogDebug(
            "GetReferencesFromWorkflow called for storageId={StorageId} repositoryId={RepositoryId} workflowId={WorkflowId}. Workflow no longer owns scan sources; references must come from the scan request.",
            request.StorageId, request.RepositoryId, request.WorkflowId);
    }

    public async Task<ScanResponse> HandleScanArtifacts(StartScanCommandRequest request,
        Workflow workflow, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        List<string> failedOperations = [];

        List<string?> scanIdList;
 
            // At most one ID is collected, because the artifact path makes a single start-scan
            // call for the whole request.
            scanIdList = [];

            var scanId = await _scanTagBranchHelper.HandleArtifactOrPackage(request.UserInfo, request, workflow, failedOperations, cancellationToken);
            if (string.IsNullOrWhiteSpace(scanId))
            {
                _logger.LogWarning(
                    "Unexpected empty scanId was returned by StartScan with no artifacts for serviceID:{ServiceId} and repositoryId:{RepositoryId}",
                    request.StorageId, request.RepositoryId);
            }
            else
            {
                scanIdList.Add(scanId);
            }
        

        return CreateReferencesResponse(scanIdList, failedOperations);
    }
}
