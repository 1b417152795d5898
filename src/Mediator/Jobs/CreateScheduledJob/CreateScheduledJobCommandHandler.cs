using System.Text.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;
using Jalridex.Mddso.Api.Helpers.Jobs;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Helpers.Workflows;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.CreateScheduledJob;

/// <summary>
/// Creates a scheduled job: validates the targets, the recurrence pattern and the workflow first, resolves
/// each target's references as a scan-now job does, then asks the workflow manager to store one schedule per
/// repository reference, their first runs spread over the recurrence interval. A target none of whose
/// schedules was stored is reported in FailedRepositories and never aborts the other targets.
/// </summary>
internal sealed class CreateScheduledJobCommandHandler(
    IStorageClient storageClient,
    IWorkflowResolver workflowResolver,
    IJobReferenceResolver referenceResolver,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    ILogger<CreateScheduledJobCommandHandler> logger)
    : IRequestHandler<CreateScheduledJobCommandRequest, CreateScheduledJobCommandResponse>
{
    public async Task<CreateScheduledJobCommandResponse> Handle(CreateScheduledJobCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dto = request.Dto;
        var priority = dto.Priority.GetValueOrDefault();
        var jobName = JobNameHelper.Resolve(dto.Name, JobTriggerType.Scheduled);

        if (dto.Targets == null || dto.Targets.Count == 0)
        {
            return Response(HandlerResponse.ResultType.Error, priority, "At least one target must be provided.");
        }

        var pattern = dto.RecurrencePattern;
        var patternError = ValidateRecurrencePattern(pattern);
        if (patternError != null)
        {
            return Response(HandlerResponse.ResultType.Error, priority, patternError);
        }

        var jobLevelMode = dto.ReferenceSelectionMode.GetValueOrDefault(ReferenceSelectionMode.Default);
        var workflowId = string.IsNullOrWhiteSpace(dto.WorkflowId) ? WorkflowConstants.DefaultWorkflowId : dto.WorkflowId;
        Workflow? workflow = null;
        if (workflowId != WorkflowConstants.DefaultWorkflowId)
        {
            var resolution = await workflowResolver.ValidateExists(workflowId, cancellationToken);
            if (!resolution.IsResolved)
            {
                return Response(HandlerResponse.ResultType.NotFound, priority,
                    resolution.Message ?? $"Workflow with ID '{workflowId}' not found.");
            }

            workflow = resolution.Workflow;
        }

        // References are resolved for every target first, so the dispersion knows how many schedules
        // share the interval.
        var failedRepositories = new List<string>();
        var planned = new List<(JobTargetDto Target, NewStorage Storage, string? Reference)>();
        var storageCache = new Dictionary<string, NewStorage?>(StringComparer.Ordinal);
        foreach (var target in dto.Targets)
        {
            var references = await ResolveTargetAsync(target, target.ReferenceSelectionMode ?? jobLevelMode,
                storageCache, cancellationToken);
            if (references == null)
            {
                failedRepositories.Add(target.RepositoryId);
                continue;
            }

            planned.AddRange(references.Cast<string?>().DefaultIfEmpty(null).Select(reference => (target, references.Storage, reference)));
        }

        var dispersion = new ScanScheduleDispersionHelper(planned.Count, pattern);
        var jobIds = new List<string>();
        var nextRunTimes = new List<DateTime>();
        var scheduledRepositories = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (target, storage, reference) in planned)
        {
            var nextRun = ScanScheduleDispersionHelper.GetScanScheduleStartTimeWithDelay(pattern, dispersion.CalculateDelay());
            var scheduleId = await TryCreateScheduleAsync(target, storage, reference, nextRun, workflowId, workflow,
                jobName, priority, pattern, request.UserInfo, cancellationToken);
            if (scheduleId == null)
            {
                continue;
            }

            jobIds.Add(scheduleId);
            nextRunTimes.Add(nextRun);
            scheduledRepositories.Add(target.RepositoryId);
        }

        failedRepositories.AddRange(planned.Select(p => p.Target.RepositoryId).Distinct()
            .Where(repositoryId => !scheduledRepositories.Contains(repositoryId)));

        if (jobIds.Count == 0)
        {
            return Response(HandlerResponse.ResultType.Error, priority,
                "Failed to create schedules for all requested targets.", failedRepositories: failedRepositories);
        }

        return new CreateScheduledJobCommandResponse
        {
            Result = failedRepositories.Count == 0 ? HandlerResponse.ResultType.Success : HandlerResponse.ResultType.MultiStatus,
            ResponseMessage = failedRepositories.Count == 0
                ? "Scheduled job created"
                : $"Scheduled job created with {failedRepositories.Count} failed target(s).",
            ResponseKey = "REST_API_MSG_SUCCESS",
            JobIds = jobIds,
            Priority = priority,
            NextRunTime = nextRunTimes.Min(),
            FailedRepositories = failedRepositories
        };
    }

    /// <summary>
    /// The start time of each pattern reads the settings of its own kind; a pattern without them (or Once,
    /// which the scheduler does not repeat) is refused before anything is stored.
    /// </summary>
    internal static string? ValidateRecurrencePattern(RecurrencePatternNullable? pattern) => pattern?.Type switch
    {
        null => "A recurrence pattern must be provided.",
        RecurrencePatternType.Hourly when pattern.HourlyRecurrence is not { EveryNumberOfHours: > 0 } =>
            "An hourly recurrence needs EveryNumberOfHours of at least 1.",
        RecurrencePatternType.Daily when pattern.DailyRecurrence is null => "A daily recurrence needs its settings.",
        RecurrencePatternType.Weekly when pattern.WeeklyRecurrence is not { DaysOfWeek.Count: > 0 } =>
            "A weekly recurrence needs at least one day of the week.",
        RecurrencePatternType.Monthly when pattern.MonthlyRecurrence is null => "A monthly recurrence needs its settings.",
        RecurrencePatternType.Hourly or RecurrencePatternType.Daily or RecurrencePatternType.Weekly
            or RecurrencePatternType.Monthly or RecurrencePatternType.Custom => null,
        _ => $"Recurrence pattern type '{pattern.Type}' cannot be scheduled."
    };

    /// <summary>
    /// Returns null when the storage is missing or its references cannot be resolved.
    /// </summary>
    private async Task<ResolvedReferences?> ResolveTargetAsync(JobTargetDto target, ReferenceSelectionMode mode,
        Dictionary<string, NewStorage?> storageCache, CancellationToken cancellationToken)
    {
        if (!storageCache.TryGetValue(target.StorageId, out var storage))
        {
            storage = await storageClient.GetStorageInfo(target.StorageId, cancellationToken);
            storageCache[target.StorageId] = storage;
        }

        if (storage == null)
        {
            logger.LogError("CreateScheduledJobCommandHandler: storage {StorageId} not found for target {RepositoryId}.",
                target.StorageId, target.RepositoryId);
            return null;
        }

        if (mode == ReferenceSelectionMode.Specific
            && (target.References == null || !target.References.Any(r => !string.IsNullOrWhiteSpace(r))))
        {
            logger.LogError("CreateScheduledJobCommandHandler: target {RepositoryId} uses Specific mode without references.",
                target.RepositoryId);
            return null;
        }

        try
        {
            var references = await referenceResolver.ResolveAsync(mode, target.References ?? [], storage,
                target.RepositoryId, cancellationToken);
            return new ResolvedReferences(storage, references);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CreateScheduledJobCommandHandler: reference resolution failed for repository {RepositoryId}.",
                target.RepositoryId);
            return null;
        }
    }

    private async Task<string?> TryCreateScheduleAsync(JobTargetDto target, NewStorage storage, string? reference,
        DateTime nextRun, string workflowId, Workflow? workflow, string jobName, MessagePriority priority,
        RecurrencePatternNullable pattern, UserInfo userInfo, CancellationToken cancellationToken)
    {
        var extProps = new ScanScheduleCompositeBase.ScanScheduleExtProps
        {
            ProtocolType = storage.StorageType.ProtocolType.ToString(),
            VendorType = storage.StorageType.VendorType.ToString(),
            RepositoryId = target.RepositoryId,
            RepositoryName = target.RepositoryName,
            RepositoryReference = reference,
            ServiceName = storage.Name,
            Connection = target.Connection,
            Organization = target.Organization,
            PackageType = target.PackageType,
            RepositoryType = target.RepositoryType,
            WorkflowId = workflowId,
            WorkflowName = workflow?.Name,
            TriggeredBy = userInfo.UserName,
            RecurrencePattern = pattern
        };

        try
        {
            var response = await eventBusService.PublishRpc<CreateScheduledScanEvent, CreateScheduledScanRpcResponse>(
                new CreateScheduledScanEvent
                {
                    TenantId = tenantProvider.TenantId,
                    MessagePriority = priority,
                    ScheduledScanDto = new ScheduledScanDto
                    {
                        Name = jobName,
                        StorageId = target.StorageId,
                        UserId = userInfo.UserId,
                        Priority = (int)priority,
                        CreatedAt = DateTime.UtcNow,
                        NextScanTime = nextRun,
                        AdditionalProperties = JsonSerializer.Serialize(extProps)
                    }
                }, cancellationToken);

            if (response.Result is RpcResponse.ResultType.Success or RpcResponse.ResultType.Ok
                && !string.IsNullOrEmpty(response.ScheduledScanId))
            {
                return response.ScheduledScanId;
            }

            logger.LogError("CreateScheduledJobCommandHandler: schedule for repository {RepositoryId} reference {Reference} refused: {Message}",
                target.RepositoryId, reference ?? "<default>", response.ResponseMessage);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CreateScheduledJobCommandHandler: creating the schedule threw for repository {RepositoryId}.",
                target.RepositoryId);
        }

        return null;
    }

    private static CreateScheduledJobCommandResponse Response(HandlerResponse.ResultType result, MessagePriority priority,
        string message, IReadOnlyList<string>? failedRepositories = null) => new()
    {
        Result = result,
        ResponseMessage = message,
        ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
        Priority = priority,
        FailedRepositories = failedRepositories ?? []
    };

    /// <summary>A target's storage and the references the selection mode gave for it.</summary>
    private sealed class ResolvedReferences(NewStorage storage, IReadOnlyList<string> references) : List<string>(references)
    {
        public NewStorage Storage { get; } = storage;
    }
}
