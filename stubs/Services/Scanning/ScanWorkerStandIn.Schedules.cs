// Stand-in for the workflow manager's scan scheduler (see ScanWorkerStandIn.cs): stores the schedules the
// gateway creates (table scan_schedules), answers its schedule queries and deletes, and starts each schedule's
// scan when it is due. Not the real service.
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events;
using Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Scanning;

internal sealed partial class ScanWorkerStandIn
{
    /// <summary>How often the scheduler looks for due schedules.</summary>
    internal static readonly TimeSpan SchedulerPeriod = TimeSpan.FromSeconds(10);

    private Timer? scheduler;

    private async Task SubscribeSchedules(CancellationToken cancellationToken)
    {
        await bus.SubscribeRpc<CreateScheduledScanEvent, CreateScheduledScanRpcResponse>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.CreateScheduledScan), CreateSchedule, cancellationToken);
        await bus.SubscribeRpc<DeleteScheduledScanEvent, RemoveScanSchedulesEventRpcResponse>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.DeleteScheduledScan), DeleteSchedules, cancellationToken);
        await bus.SubscribeRpc<ScheduledScanDbQueryEvent, ScheduleScanDbQueryRpcResponse>(
            DetailedScanEvents.GetOptions(DetailedScanEvents.GetScheduledScanQueryDbEvent), QuerySchedules, cancellationToken);
        scheduler = new Timer(_ => _ = RunDueSchedules(), null, SchedulerPeriod, SchedulerPeriod);
    }

    /// <summary>
    /// Stores a schedule; one for the same storage, repository, reference and workflow is refused.
    /// </summary>
    private async Task<CreateScheduledScanRpcResponse> CreateSchedule(CreateScheduledScanEvent request,
        CancellationToken cancellationToken)
    {
        var dto = request.ScheduledScanDto;
        var props = ExtProps(dto.AdditionalProperties);
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var sameStorage = await db.ScanSchedules.AsNoTracking().Where(s => s.StorageId == dto.StorageId)
            .ToListAsync(cancellationToken);
        if (sameStorage.Select(s => ExtProps(s.AdditionalProperties)).Any(p => p?.RepositoryId == props?.RepositoryId
                && p?.RepositoryReference == props?.RepositoryReference && p?.WorkflowId == props?.WorkflowId))
        {
            return new CreateScheduledScanRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = $"Repository '{props?.RepositoryId}' is already scheduled with this workflow and reference."
            };
        }

        var schedule = new ScanSchedule
        {
            Id = Guid.CreateVersion7().ToString(),
            Name = dto.Name,
            StorageId = dto.StorageId,
            UserId = dto.UserId,
            CreatedAt = DateTime.UtcNow,
            NextScanTime = dto.NextScanTime,
            AdditionalProperties = dto.AdditionalProperties
        };
        db.ScanSchedules.Add(schedule);
        await db.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Schedule {ScheduleId} stored for repository {Repository}; first run {NextRun:O}.",
            schedule.Id, props?.RepositoryName ?? props?.RepositoryId, schedule.NextScanTime);
        return new CreateScheduledScanRpcResponse { Result = RpcResponse.ResultType.Success, ScheduledScanId = schedule.Id };
    }

    private async Task<RemoveScanSchedulesEventRpcResponse> DeleteSchedules(DeleteScheduledScanEvent request,
        CancellationToken cancellationToken)
    {
        var ids = request.ScheduledScanIds.ToList();
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var removed = await db.ScanSchedules.Where(s => ids.Contains(s.Id)).Select(s => s.Id).ToListAsync(cancellationToken);
        await db.ScanSchedules.Where(s => removed.Contains(s.Id)).ExecuteDeleteAsync(cancellationToken);
        return new RemoveScanSchedulesEventRpcResponse
        {
            Result = removed.Count == 0 ? RpcResponse.ResultType.NotFound : RpcResponse.ResultType.Success,
            ResponseMessage = removed.Count == 0 ? "No such schedule." : null,
            ScanScheduleIds = removed
        };
    }

    private async Task<ScheduleScanDbQueryRpcResponse> QuerySchedules(ScheduledScanDbQueryEvent request,
        CancellationToken cancellationToken)
    {
        var filter = request.Filter;
        var ids = filter?.ScheduledScanId?.ToList();
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = db.ScanSchedules.AsNoTracking();
        if (ids != null)
        {
            query = query.Where(s => ids.Contains(s.Id));
        }

        if (filter?.StorageId != null)
        {
            query = query.Where(s => s.StorageId == filter.StorageId);
        }

        var schedules = (await query.OrderBy(s => s.CreatedAt).ToListAsync(cancellationToken))
            .Where(s => filter?.WorkflowId == null || ExtProps(s.AdditionalProperties)?.WorkflowId == filter.WorkflowId);
        return new ScheduleScanDbQueryRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ScheduledScans = schedules.Select(s => new ScheduledScanDto
            {
                Id = s.Id,
                Name = s.Name,
                StorageId = s.StorageId ?? string.Empty,
                UserId = s.UserId ?? string.Empty,
                CreatedAt = s.CreatedAt,
                NextScanTime = s.NextScanTime ?? DateTime.MinValue,
                LastScanTime = s.LastScanTime,
                AdditionalProperties = s.AdditionalProperties
            }).ToList()
        };
    }

    /// <summary>
    /// Starts the scan of every schedule that is due and moves it to its next run.
    /// </summary>
    internal async Task RunDueSchedules()
    {
        try
        {
            var now = DateTime.UtcNow;
            await using var db = await contextFactory.CreateDbContextAsync();
            var due = await db.ScanSchedules.Where(s => s.NextScanTime != null && s.NextScanTime <= now).ToListAsync();
            foreach (var schedule in due)
            {
                var props = ExtProps(schedule.AdditionalProperties);
                schedule.LastScanTime = now;
                schedule.NextScanTime = NextRun(props?.RecurrencePattern, now);
                await db.SaveChangesAsync();

                var scanId = await CreateScan(ScanType.Scheduled, schedule.StorageId ?? string.Empty, props?.WorkflowId,
                    schedule.Id, null, schedule.Name, JsonSerializer.Serialize(ScanProperties(props)), 0, realTime: false,
                    CancellationToken.None);
                RunInBackground(scanId);
                logger.LogInformation("Schedule {ScheduleId} was due: scan {ScanId} started; next run {NextRun:O}.",
                    schedule.Id, scanId, schedule.NextScanTime);
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Scheduler sweep failed.");
        }
    }

    /// <summary>
    /// When a schedule runs next after a run at <paramref name="now"/>: hourly patterns count their hours
    /// from the run, custom ones run every minute, calendar patterns start at their next day (as their first
    /// run did); a schedule without a pattern does not run again (null).
    /// </summary>
    internal static DateTime? NextRun(RecurrencePatternNullable? pattern, DateTime now) => pattern?.Type switch
    {
        RecurrencePatternType.Hourly => now.AddHours(Math.Max(1, pattern.HourlyRecurrence?.EveryNumberOfHours ?? 1)),
        RecurrencePatternType.Custom => now.AddMinutes(1),
        RecurrencePatternType.Daily or RecurrencePatternType.Weekly or RecurrencePatternType.Monthly =>
            ScanScheduleDispersionHelper.GetScanScheduleStartTimeWithDelay(pattern, TimeSpan.Zero),
        _ => null
    };

    private static ScanScheduleCompositeBase.ScanScheduleExtProps? ExtProps(string? json) =>
        string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<ScanScheduleCompositeBase.ScanScheduleExtProps>(json);

    private static AdditionalProperties ScanProperties(ScanScheduleCompositeBase.ScanScheduleExtProps? props) => new()
    {
        ProtocolType = props?.ProtocolType,
        RepositoryId = props?.RepositoryId,
        RepositoryName = props?.RepositoryName,
        RepositoryReference = props?.RepositoryReference,
        RepositoryRevision = props?.RepositoryRevision,
        RepositoryType = props?.RepositoryType,
        ServiceName = props?.ServiceName,
        Connection = props?.Connection,
        Organization = props?.Organization,
        PackageType = props?.PackageType,
        WorkflowId = props?.WorkflowId,
        WorkflowName = props?.WorkflowName,
        ScanTargetPath = props?.ScanTargetPath,
        Metadata = props?.Metadata
    };
}
