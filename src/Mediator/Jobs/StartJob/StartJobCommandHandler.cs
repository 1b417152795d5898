/*
 * Starts a job by checking its targets, resolving an optional workflow, and then starting one
 * instant scan per resolved reference of each target through the mediator. Handle validates
 * everything up front and then walks the targets in order. For each target, ProcessTargetAsync
 * looks up storage (cached by storage ID for the duration of one call) and resolves references,
 * and TryStartScanAsync sends one StartScanCommandRequest per reference. A target that yields no
 * scan IDs is recorded as failed, and the result is Error when no scan started, MultiStatus when
 * some targets failed, and Success otherwise. A missing storage, a reference-resolution error or a
 * failed scan start is logged rather than thrown.
 */
using System.Runtime.CompilerServices;
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Dtos;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Helpers.Jobs;
using Jalridex.Mddso.Api.Helpers.Workflows;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Jobs.StartJob;

internal sealed class StartJobCommandHandler(
    IStorageClient storageClient,
    IWorkflowResolver workflowResolver,
    IJobReferenceResolver referenceResolver,
    IMediator mediator,
    ILogger<StartJobCommandHandler> logger) : IRequestHandler<StartJobCommandRequest, StartJobCommandResponse>
{
    public async Task<StartJobCommandResponse> Handle(StartJobCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dto = request.Dto;
        // An unset priority becomes the enum's default value, and that value is echoed in every
        // response, including error responses.
        var priority = dto.Priority.GetValueOrDefault();
        // The name is resolved once with the ScanNow trigger and reused as the Name of every scan
        // this job starts.
        var jobName = JobNameHelper.Resolve(dto.Name, JobTriggerType.ScanNow);

        // A null or empty target list is rejected before any workflow lookup or storage call is
        // made.
        if (dto.Targets == null || dto.Targets.Count == 0)
        {
            return ErrorResponse(priority, "At least one target must be provided.");
        }

        // The job-level mode falls back to ReferenceSelectionMode.Default, and each target may
        // override it with its own mode.
        var jobLevelMode = dto.ReferenceSelectionMode.GetValueOrDefault(ReferenceSelectionMode.Default);
        // Validation covers all targets before any scan is sent, so a single invalid Specific
        // target rejects the whole job and no scans are started.
        var preValidationFailure = ValidateSpecificMode(dto.Targets, jobLevelMode);
        if (preValidationFailure != null)
        {
            return ErrorResponse(priority, preValidationFailure);
        }

        var workflowId = string.IsNullOrWhiteSpace(dto.WorkflowId)
            ? WorkflowConstants.DefaultWorkflowId
            : dto.WorkflowId;

        Workflow? workflow = null;
        // The default workflow ID skips the resolver entirely, so workflow stays null and scans
        // are sent with a null WorkflowName.
        if (workflowId != WorkflowConstants.DefaultWorkflowId)
        {
            var resolution = await workflowResolver.ValidateExists(workflowId, cancellationToken);
            if (!resolution.IsResolved)
            {
                // The resolver's own message is preferred, and a generic one is built only when it
                // gives none; the result is NotFound rather than Error.
                return NotFoundResponse(priority, resolution.Message ?? $"Workflow with ID '{workflowId}' not found.");
            }

            workflow = resolution.Workflow;
        }

        var context = new StartJobContext(dto, workflowId, workflow, jobLevelMode, jobName, priority, request.UserInfo);

        // The cache lives only for this call, and its keys compare ordinally, so storage IDs that
        // differ only in case are fetched separately.
        var storageCache = new Dictionary<string, NewStorage>(StringComparer.Ordinal);
        var allScanIds = new List<string>();
        var failedRepositories = new List<string>();

        foreach (var target in dto.Targets)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An empty list means the target failed outright: its storage was missing, reference
            // resolution threw, or every scan start failed. A target with at least one started
            // scan is not listed as failed.
            var scanIds = await ProcessTargetAsync(target, context, storageCache, cancellationToken);
            if (scanIds.Count == 0)
            {
                // The repository ID is added once per failed target, so the same ID can appear
                // more than once if it is repeated across targets.
                failedRepositories.Add(target.RepositoryId);
                continue;
            }

            allScanIds.AddRange(scanIds);
        }

        if (allScanIds.Count == 0)
        {
            // FailedRepositories is filled here, but JobIds keeps its empty default.
            return new StartJobCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to start scans for all requested targets.",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                TriggerType = JobTriggerType.ScanNow,
                Priority = priority,
                FailedRepositories = failedRepositories
            };
        }

        // Any failed target downgrades the result to MultiStatus even though some scans
        // started.
        var resultType = failedRepositories.Count == 0
            ? HandlerResponse.ResultType.Success
            : HandlerResponse.ResultType.MultiStatus;

        return new StartJobCommandResponse
        {
            Result = resultType,
            ResponseMessage = failedRepositories.Count == 0
                ? "Job started"
                : $"Job started with {failedRepositories.Count} failed target(s).",
            ResponseKey = "REST_API_MSG_SUCCESS",
            JobIds = allScanIds,
            TriggerType = JobTriggerType.ScanNow,
            Priority = priority,
            FailedRepositories = failedRepositories
        };
    }

    private async Task<List<string>> ProcessTargetAsync(
        JobTargetDto target,
        StartJobContext context,
        Dictionary<string, NewStorage> storageCache,
        CancellationToken cancellationToken)
    {
        var storage = await ResolveStorageAsync(target.StorageId, storageCache, cancellationToken);
        if (storage == null)
        {
            logger.LogError(
                "StartJobCommandHandler: storage {StorageId} not found for target {RepositoryId}.",
                target.StorageId, target.RepositoryId);
            return [];
        }

        var protocolType = storage.StorageType.ProtocolType;
        // A per-target mode wins over the job-level mode, and it is the same rule that
        // ValidateSpecificMode applies.
        var effectiveMode = target.ReferenceSelectionMode ?? context.JobLevelMode;

        IReadOnlyList<string?> resolvedReferences;
        try
        {
            // Any exception from the resolver fails only this target; the remaining targets are
            // still processed.
            resolvedReferences = await referenceResolver.ResolveAsync(
                effectiveMode,
                target.References,
                storage,
                target.RepositoryId,
                cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "StartJobCommandHandler: reference resolution failed for repository {RepositoryId}.",
                target.RepositoryId);
            return [];
        }

        var scanIds = new List<string>();
        // DefaultIfEmpty(null) guarantees at least one scan attempt. If the resolver returns no
        // references, one scan is started with a null reference; if it returns ["a", "b"], two
        // scans are started.
        foreach (var reference in resolvedReferences.DefaultIfEmpty(null))
        {
            var ids = await TryStartScanAsync(target, storage, protocolType, reference, context, cancellationToken);
            if (ids != null)
            {
                scanIds.AddRange(ids);
            }
        }

        return scanIds;
    }

    private async Task<NewStorage?> ResolveStorageAsync(
        string storageId,
        Dictionary<string, NewStorage> storageCache,
        CancellationToken cancellationToken)
    {
        // A null lookup result is also stored in the cache, so later targets with the same storage
        // ID get null back without another storage call.
        if (storageCache.TryGetValue(storageId, out var cached))
        {
            return cached;
        }

        var storage = await storageClient.GetStorageInfo(storageId, cancellationToken);
        storageCache[storageId] = storage;
        return storage;
    }

    private async Task<IEnumerable<string>?> TryStartScanAsync(
        JobTargetDto target,
        NewStorage storage,
        ProtocolType protocolType,
        string? reference,
        StartJobContext context,
        CancellationToken cancellationToken)
    {
        // A null reference is sent as an empty RepositoryReference rather than as a list that
        // contains null.
        IEnumerable<string> references = reference != null ? [ reference ] : Array.Empty<string>();

        try
        {
            var response = await mediator.Send(new StartScanCommandRequest
            {
                StorageId = target.StorageId,
                StorageName = storage.Name,
                ScanType = Dtos.Scan.Type.ScanTypeDto.Instant,
                WorkflowId = context.WorkflowId,
                WorkflowName = context.Workflow?.Name,
                RepositoryId = target.RepositoryId,
                RepositoryName = target.RepositoryName,
                ProtocolType = protocolType,
                RepositoryReference = references,
                UserInfo = context.UserInfo,
                Name = context.JobName,
                Priority = context.Priority,
                Connection = target.Connection,
                Organization = target.Organization,
                PackageType = target.PackageType,
                RepositoryType = target.RepositoryType
            }, cancellationToken);

            // Only Success counts as success; other result types are logged with the StartScan message
            // and treated as failure.
            if (response.Result == HandlerResponse.ResultType.Success && response.ScanIds != null)
            {
                // A Success result with null ScanIds falls through and is logged as a failure.
                return response.ScanIds;
            }

            logger.LogError(
                "StartJobCommandHandler: StartScan failed for repository {RepositoryId} reference {Reference}: {Message}",
                target.RepositoryId, reference ?? "<none>", response.ResponseMessage);
            // Returning null instead of throwing lets ProcessTargetAsync move on to the target's
            // remaining references.
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "StartJobCommandHandler: StartScan threw for repository {RepositoryId} reference {Reference}.",
                target.RepositoryId, reference ?? "<none>");
            return null;
        }
    }

    private static string? ValidateSpecificMode(
        IReadOnlyList<JobTargetDto> targets,
        ReferenceSelectionMode jobLevelMode)
    {
        foreach (var target in targets)
        {
            var mode = target.ReferenceSelectionMode ?? jobLevelMode;
            // Specific mode needs at least one non-whitespace reference. For example, References
            // of ["", " "] or null both fail, while ["", "main"] passes.
            if (mode == ReferenceSelectionMode.Specific
                && (target.References == null || !target.References.Any(r => !string.IsNullOrWhiteSpace(r))))
            {
                // Only the first offending target is reported, even if several break the rule.
                return $"Target '{target.RepositoryId}' uses ReferenceSelectionMode.Specific but provided no non-empty References.";
            }
        }

        return null;
    }

    /// <summary>
    /// JobIds and FailedRepositories are not set here, so they keep their empty-array defaults.
    /// </summary>
    private static StartJobCommandResponse ErrorResponse(MessagePriority priority, string message)
    {
        return new StartJobCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = message,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            TriggerType = JobTriggerType.ScanNow,
            Priority = priority
        };
    }

    /// <summary>
    /// This differs from ErrorResponse only in its NotFound result type, and it keeps the same
    /// error response key.
    /// </summary>
    private static StartJobCommandResponse NotFoundResponse(MessagePriority priority, string message)
    {
        return new StartJobCommandResponse
        {
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = message,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            TriggerType = JobTriggerType.ScanNow,
            Priority = priority
        };
    }

    /// <summary>Bundles per-call request state passed to <see cref="ProcessTargetAsync"/>.</summary>
    private sealed record StartJobContext(
        Dtos.Jobs.StartJobDto Dto,
        string WorkflowId,
        Workflow? Workflow,
        ReferenceSelectionMode JobLevelMode,
        string JobName,
        MessagePriority Priority,
        jalridex.mdss.eventbus.common.UserInfo UserInfo);
}
