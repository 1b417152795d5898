/*
 * Starts a real-time scanning job across a list of repository targets by sending one
 * enable-scanning request per target through MediatR and merging the per-target outcomes into one
 * response. Handle checks the targets and workflow first, then walks the targets in order.
 * EnableTargetAsync does the storage lookup and send for one target, and ApplyOutcome records each
 * result into three lists shared across the loop. The storage cache lives only for one Handle
 * call, so a storage ID repeated within a request is fetched once.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Services.Classes;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.Jobs;
using Jalridex.Mddso.Api.Helpers.Workflows;
using Jalridex.Mddso.Api.Mediator.RTP;
using Jalridex.Mddso.Api.Mediator.RTP.Enable;

namespace Jalridex.Mddso.Api.Mediator.Jobs.StartRtpJob;

/// <summary>
/// Handles <see cref="StartRtpJobCommandRequest"/> by resolving each target's storage and delegating
/// per-repository RTP enablement to <see cref="IMediator"/>.
/// </summary>
internal sealed class StartRtpJobCommandHandler(
    IMediator mediator,
    IStorageClient storageClient,
    IWorkflowResolver workflowResolver,
    ILogger<StartRtpJobCommandHandler> logger
) : IRequestHandler<StartRtpJobCommandRequest, StartRtpJobCommandResponse>
{
    private readonly IMediator _mediator = mediator;
    private readonly IStorageClient _storageClient = storageClient;
    private readonly IWorkflowResolver _workflowResolver = workflowResolver;
    private readonly ILogger<StartRtpJobCommandHandler> _logger = logger;

    public async Task<StartRtpJobCommandResponse> Handle(
        StartRtpJobCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dto = request.Dto;
        // A missing priority becomes default(MessagePriority), and this value is echoed into every
        // response, including the early error responses.
        var priority = dto.Priority.GetValueOrDefault();
        var jobName = JobNameHelper.Resolve(dto.Name, JobTriggerType.RealTime);

        // An empty or missing target list is rejected before any workflow lookup or storage call
        // is made.
        if (dto.Targets is null || dto.Targets.Count == 0)
        {
            return BuildResponse(
                HandlerResponse.ResultType.Error,
                "At least one target must be provided.",
                "REST_API_MSG_AN_ERROR_OCCURRED",
                priority);
        }

        // Null, empty or whitespace IDs fall back to the default workflow, which is never passed
        // to the resolver; only a caller-supplied ID costs a ValidateExists call.
        var workflowId = string.IsNullOrWhiteSpace(dto.WorkflowId)
            ? WorkflowConstants.DefaultWorkflowId
            : dto.WorkflowId!;

        if (workflowId != WorkflowConstants.DefaultWorkflowId)
        {
            var workflowResolution = await _workflowResolver.ValidateExists(workflowId, cancellationToken);
            if (!workflowResolution.IsResolved)
            {
                // Uses the resolver's own message and builds one from the ID only when that
                // message is null.
                return BuildResponse(
                    HandlerResponse.ResultType.NotFound,
                    workflowResolution.Message ?? $"Workflow with ID '{workflowId}' not found.",
                    "REST_API_MSG_AN_ERROR_OCCURRED",
                    priority);
            }
        }

        // Bundles the values that are the same for every target, so EnableTargetAsync takes one
        // parameter instead of five.
        var context = new StartRtpJobContext(dto, workflowId, jobName, priority, request.UserInfo);
        // Keyed ordinally, so storage IDs that differ only in letter case are looked up and cached
        // separately.
        var storageCache = new Dictionary<string, jalridex.mdss.core.infrastructure.NewStorage>(StringComparer.Ordinal);
        var jobIds = new List<string>();
        var enabledRepositories = new List<string>();
        var failedRepositories = new List<string>();

        foreach (var target in dto.Targets)
        {
            // Checked for each target, so a cancelled request stops before the next storage lookup
            // or send, not only at the start.
            cancellationToken.ThrowIfCancellationRequested();

            EnableTargetOutcome outcome;
            try
            {
                outcome = await EnableTargetAsync(target, context, storageCache, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // The filter lets an OperationCanceledException escape only when this request's
                // own token was cancelled. Any other exception, including a cancellation raised
                // from another source, is logged and counted as a failure for this target, and the
                // loop moves on to the remaining targets.
                _logger.LogError(
                    ex,
                    "StartRtpJobCommandHandler: enabling real-time scanning threw for repository {RepositoryId}.",
                    target.RepositoryId);
                outcome = EnableTargetOutcome.Failed;
            }
            ApplyOutcome(outcome, target.RepositoryId, jobIds, enabledRepositories, failedRepositories);
        }

        // Error only when no target was enabled; one or more successes alongside failures gives
        // MultiStatus.
        if (enabledRepositories.Count == 0)
        {
            return BuildResponse(
                HandlerResponse.ResultType.Error,
                "Failed to enable real-time scanning for all requested targets.",
                "REST_API_MSG_AN_ERROR_OCCURRED",
                priority);
        }

        // Example: three targets with two enabled and one failed give MultiStatus and the message
        // "Real-time job started with 1 failed target(s)."; with no failures the result is
        // Success.
        var result = failedRepositories.Count == 0
            ? HandlerResponse.ResultType.Success
            : HandlerResponse.ResultType.MultiStatus;

        var message = failedRepositories.Count == 0
            ? "Real-time job started"
            : $"Real-time job started with {failedRepositories.Count} failed target(s).";

        // JobIds can be shorter than EnabledRepositories, because a target enabled without a
        // ScanId adds its repository but no ID. Failed repository IDs are not returned; only their
        // count appears in the message.
        return new StartRtpJobCommandResponse
        {
            Result = result,
            ResponseMessage = message,
            ResponseKey = "REST_API_MSG_SUCCESS",
            JobIds = jobIds,
            EnabledRepositories = enabledRepositories,
            TriggerType = JobTriggerType.RealTime,
            Priority = priority
        };
    }

    // Resolves storage metadata and enables real-time scanning for a single target.
    private async Task<EnableTargetOutcome> EnableTargetAsync(
        JobTargetDto target,
        StartRtpJobContext context,
        Dictionary<string, jalridex.mdss.core.infrastructure.NewStorage> storageCache,
        CancellationToken cancellationToken)
    {
        // A null result is cached too, so a later target naming the same missing storage hits the
        // cache and fails below without another call to the storage client.
        if (!storageCache.TryGetValue(target.StorageId, out var storage))
        {
            storage = await _storageClient.GetStorageInfo(target.StorageId, cancellationToken);
            storageCache[target.StorageId] = storage!;
        }

        if (storage is null)
        {
            _logger.LogWarning(
                "StartRtpJobCommandHandler: storage {StorageId} not found for target {RepositoryId}.",
                target.StorageId,
                target.RepositoryId);
            return EnableTargetOutcome.Failed;
        }

        // Storage, repository and connection come from the target, while workflow, user, priority
        // and name come from the shared context, so every target in one request gets the same job
        // name.
        var rtpRequest = new EnableRealTimeScanningRequest
        {
            StorageId = target.StorageId,
            RepositoryId = target.RepositoryId,
            RepositoryName = target.RepositoryName,
            Connection = target.Connection,
            WorkflowId = context.WorkflowId,
            UserInfo = context.UserInfo,
            Priority = context.Priority,
            Name = context.JobName,
        };

        var rtpResponse = await _mediator.Send(rtpRequest, cancellationToken);
        if (rtpResponse.Result != HandlerResponse.ResultType.Success)
        {
            _logger.LogError(
                "StartRtpJobCommandHandler: EnableRealTimeScanning failed for repository {RepositoryId}: {Message}",
                target.RepositoryId,
                rtpResponse.ResponseMessage);
            return EnableTargetOutcome.Failed;
        }

        // A success with a blank ScanId still counts the repository as enabled, but it contributes
        // no job ID.
        if (string.IsNullOrWhiteSpace(rtpResponse.ScanId))
        {
            _logger.LogWarning(
                "StartRtpJobCommandHandler: EnableRealTimeScanning succeeded for repository {RepositoryId} but returned no ScanId.",
                target.RepositoryId);
            return EnableTargetOutcome.EnabledWithoutScanId;
        }

        return EnableTargetOutcome.Enabled(rtpResponse.ScanId);
    }

    // Applies a target outcome to the response collections.
    private static void ApplyOutcome(
        EnableTargetOutcome outcome,
        string repositoryId,
        List<string> jobIds,
        List<string> enabledRepositories,
        List<string> failedRepositories)
    {
        // A failed outcome adds nothing to jobIds or enabledRepositories, so it can never push the
        // handler toward Success.
        if (outcome.IsFailure)
        {
            failedRepositories.Add(repositoryId);
            return;
        }

        enabledRepositories.Add(repositoryId);

        if (outcome.ScanId is not null)
        {
            jobIds.Add(outcome.ScanId);
        }
    }

    /// <summary>
    /// Used for the early error exits. It leaves JobIds and EnabledRepositories at their empty
    /// defaults.
    /// </summary>
    private static StartRtpJobCommandResponse BuildResponse(
        HandlerResponse.ResultType result,
        string message,
        string responseKey,
        MessagePriority priority) => new()
        {
            Result = result,
            ResponseMessage = message,
            ResponseKey = responseKey,
            TriggerType = JobTriggerType.RealTime,
            Priority = priority
        };

    private sealed record StartRtpJobContext(
        StartRtpJobDto Dto,
        string WorkflowId,
        string JobName,
        MessagePriority Priority,
        UserInfo UserInfo);

    /// <summary>
    /// Three shapes are produced: Enabled carries a ScanId, EnabledWithoutScanId and Failed carry
    /// none, and only Failed sets IsFailure.
    /// </summary>
    private readonly struct EnableTargetOutcome
    {
        private EnableTargetOutcome(bool isFailure, string? scanId)
        {
            IsFailure = isFailure;
            ScanId = scanId;
        }

        public bool IsFailure { get; }
        public string? ScanId { get; }

        public static EnableTargetOutcome Enabled(string scanId) => new(false, scanId);
        public static EnableTargetOutcome Failed { get; } = new(true, null);
        public static EnableTargetOutcome EnabledWithoutScanId { get; } = new(false, null);
    }
}
