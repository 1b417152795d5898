/*
 * Turns a start-scan request into scan jobs and builds the API response. Handle first calls
 * GetWorkflow, which asks the workflow resolver for the requested workflow or a temporary one, and
 * returns the resolver's error message at once if that fails. It then fills in a missing workflow
 * name, filters the requested references and passes them through the scan helper. OCI registry
 * requests go to artifact scanning; all others go to reference scanning. Success is reported only
 * when the helper's ScanResponse shows no failures and at least one scan ID.
 */
using MediatR;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Microsoft.IdentityModel.Tokens;
using Jalridex.Mddso.Api.Dtos.Policy;
using Jalridex.Mddso.Api.Dtos.Scan.Create;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Helpers.Workflows;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Validators;

namespace Jalridex.Mddso.Api.Mediator.Scans.StartScan;

/// <summary>
/// Handler for the <see cref="StartScanCommandRequest"/> to start a scan for the specified repositories.
/// </summary>
/// <param name="workflowResolver">The workflow resolver service.</param>
/// <param name="scanHelper">The scan helper service.</param>
/// <param name="logger">The logger instance.</param>
internal class StartScanCommandHandler(IWorkflowResolver workflowResolver, IScanHelper scanHelper, ILogger<StartScanCommandHandler> logger) : IRequestHandler<StartScanCommandRequest, StartScanCommandResponse>
{
    public async Task<StartScanCommandResponse> Handle(StartScanCommandRequest request, CancellationToken cancellationToken)
    {
        // Stops before any workflow lookup if the call was already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        // Fetch workflow (or create temporary default workflow)
        var workflowFetchResult = await GetWorkflow(request, cancellationToken);

        // If there's an error in the fetch, return the error response
        if (workflowFetchResult.ErrorResponse != null)
        {
            // No scan is attempted when the workflow cannot be resolved.
            return workflowFetchResult.ErrorResponse;
        }

        // GetWorkflow leaves Workflow unset only when it also sets ErrorResponse, so this relies
        // on the resolver supplying a workflow whenever it reports IsResolved.
        var workflow = workflowFetchResult.Workflow!;

        // The request is updated in place, so the scan helper calls below see a name. Example: an
        // empty request name with an unnamed temporary workflow becomes "Default Workflow".
        if (string.IsNullOrEmpty(request.WorkflowName))
        {
            request.WorkflowName = string.IsNullOrEmpty(workflow.Name) ? "Default Workflow" : workflow.Name;
        }

        // Get all valid references from the request object.
        var referencesToScan = request.RepositoryReference?.Where(reference => !string.IsNullOrWhiteSpace(reference)).ToList() ?? [];

        // Modify the request object to exclude any references that fail the import filter as a safety measure
        scanHelper.GetReferencesFromWorkflow(request, referencesToScan, workflow);
        // Only OciRegistry goes to artifact scanning, and that path is not given the filtered
        // list. A null ProtocolType takes the reference path.
        ScanResponse? scanResponse = ((request.ProtocolType == ProtocolType.OciRegistry) ? (await scanHelper.HandleScanArtifacts(request, workflow, cancellationToken)) : (await scanHelper.HandleScanReferences(request, referencesToScan, workflow, cancellationToken)));

        // All four checks must pass. A Success result with zero scan IDs, or with a null
        // FailedOperations list, falls through to the error branch.
        if (scanResponse != null && scanResponse.Result == ResponseResultType.Success && scanResponse.FailedOperations is { Count: 0 }  && scanResponse.ScanIdList is { Count: > 0 })
        {
            // StorageId is returned as ServiceId. WorkflowName comes from the resolved workflow,
            // not from the possibly defaulted request name.
            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "All operations successful.",
                ResponseKey = "REST_API_MSG_SUCCESS",
                ScanIds = scanResponse.ScanIdList,
                ReferencesUsedForScanning = referencesToScan,
                ProtocolType = request.ProtocolType,
                RepositoryId = request.RepositoryId,
                RepositoryName = request.RepositoryName,
                ServiceId = request.StorageId,
                StorageName = request.StorageName,
                WorkflowName = workflow.Name,
                WorkflowId = workflow.Id,
                TriggerEvent = request.ScanType.ToString(),
                TriggerBy = request.UserInfo?.UserName,
            };
        }
        else
        {
            // A placeholder entry is used when the response or its failure list is null. If the
            // list is empty, for example on success with no scan IDs, the joined text is empty.
            logger.LogError("Failed RPC Requests: {FailedOperations}", string.Join(", ", scanResponse?.FailedOperations ?? new(1) { "Failed to get FailedOperation list" }));
            // The error response carries no scan IDs or echoed request fields.
            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed operations: " + Environment.NewLine + string.Join(", ", scanResponse?.FailedOperations ?? new(1) { "Failed to get FailedOperation list" }),
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            };
        }
    }

    /// <summary>
    /// Result of fetching a workflow or creating a temporary default workflow.
    /// </summary>
    private class WorkflowFetchResult
    {
        /// <summary>
        /// Set only when resolution failed; otherwise Workflow is set.
        /// </summary>
        public StartScanCommandResponse? ErrorResponse { get; init; }

        public Workflow? Workflow { get; init; }
    }

    /// <summary>
    /// The resolver is called for every request, including empty or default IDs.
    /// </summary>
    private async Task<WorkflowFetchResult> GetWorkflow(StartScanCommandRequest request, CancellationToken cancellationToken)
    {
        // This branch only logs; creating the temporary workflow is left to the resolver.
        if (string.IsNullOrWhiteSpace(request.WorkflowId) || request.WorkflowId == WorkflowConstants.DefaultWorkflowId)
        {
            logger.LogDebug("No workflow specified for scan of {StorageName}/{RepositoryName}; a temporary workflow will be created",
                request.StorageName, request.RepositoryName);
        }

        var result = await workflowResolver.ResolveOrCreateTemporary(request.WorkflowId, cancellationToken);
        if (result.IsResolved)
        {
            return new WorkflowFetchResult { Workflow = result.Workflow };
        }

        // The resolver's message is passed through as the response message.
        return new WorkflowFetchResult
        {
            ErrorResponse = new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = result.Message,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            }
        };
    }
}
