// Stand-in for the workflow manager's scanning part and its scan workers: answers the gateway's scan routes
// (start, stop, get, delete, real-time protection) on the shared database, scans the files a scan's source
// holds (a repository/reference of a storage, or the staged direct upload) through the scanning engine's REST
// API, records the scan, its files and their results, and reports back on the routes the gateway subscribes
// to (ProcessScannedFile for cancelled and failed files, ProcessPackages, ProcessScan). Not the real services.
using System.Collections.Concurrent;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StopScan;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Projections;
using Mddso.Common.Events;
using Mddso.Common.Events.Scans;
using Mddso.Common.Events.Scans.GetScan;
using Mddso.Core.Common.Scans;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Scanning;

/// <summary>
/// Subscribes the scan routes and runs each started scan in the background; the scan itself is in the
/// other part of this class.
/// </summary>
internal sealed partial class ScanWorkerStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<ScanWorkerStandIn> logger) : IHostedService
{
    /// <summary>Stops for the scans running now, by scan id.</summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> running = new();

    private IEventBus bus = null!;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.SubscribeRpc<StartScanEvent, StartScanRpcResponse>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.StartScan), StartScan, cancellationToken);
        await bus.Subscribe<StopScanEvent>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.StopScan), StopScan, cancellationToken);
        await bus.SubscribeRpc<GetScanEvent, GetScanEventRpcResponse>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.GetScan), GetScan, cancellationToken);
        await bus.Subscribe<DeleteScanEvent>(
            DetailedScanEvents.GetOptions(DetailedScanEvents.DeleteScanEvent), DeleteScans, cancellationToken);
        await bus.SubscribeRpc<CreateRtpScanEvent, CreateRtpScanRpcResponse>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.CreateRtpScan), CreateRtpScan, cancellationToken);
        await bus.SubscribeRpc<ConfigureRtpScanEvent, ConfigureRtpScanRpcResponse>(
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ConfigureRtpScan), ConfigureRtpScan, cancellationToken);
        await SubscribeSchedules(cancellationToken);
        logger.LogInformation("Scan worker stand-in is answering on the gateway's scan routes.");
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        scheduler?.Dispose();
        foreach (var stop in running.Values)
        {
            stop.Cancel();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Records the scan (Pending) and answers its id at once; the files are scanned in the background.
    /// </summary>
    private async Task<StartScanRpcResponse> StartScan(StartScanEvent request, CancellationToken cancellationToken)
    {
        var scanId = await CreateScan((ScanType)(int)request.ScanType, request.StorageId, request.WorkflowId,
            request.ScanScheduleId, request.ScanPartition, request.Name, request.AdditionalProperties,
            (int)request.MessagePriority, realTime: false, cancellationToken);
        RunInBackground(scanId);
        return new StartScanRpcResponse { Result = RpcResponse.ResultType.Success, ScanId = scanId };
    }

    internal async Task<string> CreateScan(ScanType scanType, string storageId, string? workflowId, string? scheduleId,
        string? partition, string? name, string? additionalProperties, int priority, bool realTime,
        CancellationToken cancellationToken)
    {
        var properties = string.IsNullOrWhiteSpace(additionalProperties)
            ? null
            : JsonSerializer.Deserialize<AdditionalProperties>(additionalProperties);
        var scan = new ScanCompositeProjectionSql
        {
            Id = Guid.CreateVersion7().ToString(),
            Name = name ?? properties?.RepositoryName,
            ScanType = scanType,
            ScanningState = realTime ? ScanningState.New : ScanningState.Pending,
            StorageId = storageId,
            WorkflowId = string.IsNullOrEmpty(workflowId) ? properties?.WorkflowId : workflowId,
            ScanScheduleId = scheduleId,
            ScanPartition = partition,
            Priority = priority,
            RealTimeIsEnabled = realTime,
            StartTime = DateTime.UtcNow,
            Errors = [],
            AdditionalProperties = properties
        };
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        db.Scans.Add(scan);
        await db.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Scan {ScanId} ({ScanType}) recorded for storage {StorageId}, repository {Repository}.",
            scan.Id, scanType, storageId, properties?.RepositoryName ?? properties?.RepositoryId);
        return scan.Id;
    }

    internal void RunInBackground(string scanId)
    {
        var stop = new CancellationTokenSource();
        running[scanId] = stop;
        _ = Task.Run(async () =>
        {
            try
            {
                await RunScan(scanId, stop.Token);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Scan {ScanId} failed.", scanId);
                await SetState(scanId, ScanningState.Failed, e.Message);
            }
            finally
            {
                running.TryRemove(scanId, out _);
                stop.Dispose();
            }
        });
    }

    /// <summary>
    /// Stops a running scan (Aborted) or a real-time scan (disabled); a finished scan keeps its state.
    /// </summary>
    private async Task StopScan(StopScanEvent request, CancellationToken cancellationToken)
    {
        if (running.TryGetValue(request.ScanId, out var stop))
        {
            await stop.CancelAsync();
        }

        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var scan = await db.Scans.FirstOrDefaultAsync(s => s.Id == request.ScanId, cancellationToken);
        if (scan == null)
        {
            logger.LogWarning("Stop of unknown scan {ScanId} ignored.", request.ScanId);
            return;
        }

        if (!IsFinished(scan.ScanningState) || scan.RealTimeIsEnabled)
        {
            scan.ScanningState = ScanningState.Aborted;
            scan.RealTimeIsEnabled = false;
            scan.StopTime = DateTime.UtcNow;
            await db.SaveChangesAsync(cancellationToken);
        }

        logger.LogInformation("Scan {ScanId} stopped by {User}; state {State}.", scan.Id, request.UserInfo?.UserName,
            scan.ScanningState);
    }

    internal static bool IsFinished(ScanningState state) =>
        state is ScanningState.Completed or ScanningState.Failed or ScanningState.Aborted;

    private async Task<GetScanEventRpcResponse> GetScan(GetScanEvent request, CancellationToken cancellationToken)
    {
        var ids = request.Filter?.ScanId?.ToList();
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = db.Scans.AsNoTracking();
        if (ids != null)
        {
            query = query.Where(s => ids.Contains(s.Id));
        }

        var scans = await query.OrderByDescending(s => s.StartTime).ToListAsync(cancellationToken);
        return new GetScanEventRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            Scans = scans.Select(s => new ScanDto
            {
                Id = s.Id,
                Name = s.Name,
                ScanType = s.ScanType,
                ScanningState = s.ScanningState,
                DiscoveryState = IsFinished(s.ScanningState) ? DiscoveryState.Completed : DiscoveryState.Running,
                StorageId = s.StorageId,
                WorkflowId = s.WorkflowId,
                ScanScheduleId = s.ScanScheduleId,
                ScanPartition = s.ScanPartition,
                Priority = s.Priority,
                RealTimeIsEnabled = s.RealTimeIsEnabled,
                StartTime = s.StartTime,
                StopTime = s.StopTime,
                Errors = s.Errors,
                AdditionalProperties = s.AdditionalProperties
            }).ToList()
        };
    }

    /// <summary>
    /// Deletes each scan with its files, results and statistics. A scan still running is kept unless the
    /// delete is forced (then it is stopped first).
    /// </summary>
    private async Task DeleteScans(DeleteScanEvent request, CancellationToken cancellationToken)
    {
        foreach (var item in request.Scans ?? [])
        {
            await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
            var state = await db.Scans.Where(s => s.Id == item.ScanId).Select(s => (ScanningState?)s.ScanningState)
                .FirstOrDefaultAsync(cancellationToken);
            if (state is ScanningState.Pending or ScanningState.Running && item.DeleteHandling?.ForceDelete != true)
            {
                logger.LogWarning("Scan {ScanId} is {State}; not deleted without force.", item.ScanId, state);
                continue;
            }

            if (running.TryGetValue(item.ScanId, out var stop))
            {
                await stop.CancelAsync();
            }

            var results = await db.FileScanResults.Where(r => r.ScanId == item.ScanId).ExecuteDeleteAsync(cancellationToken);
            var files = await db.Files.Where(f => f.ScanId == item.ScanId).ExecuteDeleteAsync(cancellationToken);
            await db.ScanStatistics.Where(s => s.Id == item.ScanId).ExecuteDeleteAsync(cancellationToken);
            var scans = await db.Scans.Where(s => s.Id == item.ScanId).ExecuteDeleteAsync(cancellationToken);
            logger.LogInformation("Deleted scan {ScanId} ({Scans} scan, {Files} files, {Results} results) for {User}.",
                item.ScanId, scans, files, results, request.UserInfo?.UserName);
        }
    }

    /// <summary>
    /// Records the real-time scan of one repository (its partition); it starts watching when configured.
    /// </summary>
    private async Task<CreateRtpScanRpcResponse> CreateRtpScan(CreateRtpScanEvent request, CancellationToken cancellationToken)
    {
        var scanId = await CreateScan(ScanType.RealTime, request.StorageId, request.WorkflowId, null, request.ScanPartition,
            null, request.AdditionalProperties, (int)request.MessagePriority, realTime: false, cancellationToken);
        return new CreateRtpScanRpcResponse { Result = RpcResponse.ResultType.Success, ScanId = scanId };
    }

    /// <summary>
    /// Enables a real-time scan: names it, scans the repository's current content, then stays Idle
    /// (watching) until stopped.
    /// </summary>
    private async Task<ConfigureRtpScanRpcResponse> ConfigureRtpScan(ConfigureRtpScanEvent request,
        CancellationToken cancellationToken)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var scan = await db.Scans.FirstOrDefaultAsync(s => s.Id == request.ScanId && s.ScanType == ScanType.RealTime,
            cancellationToken);
        if (scan == null)
        {
            return new ConfigureRtpScanRpcResponse
            {
                Result = RpcResponse.ResultType.NotFound, ResponseMessage = $"No real-time scan {request.ScanId}."
            };
        }

        scan.Name = request.Name ?? scan.Name;
        scan.WorkflowId = string.IsNullOrEmpty(request.WorkflowId) ? scan.WorkflowId : request.WorkflowId;
        scan.ScanPartition = request.ScanPartition ?? scan.ScanPartition;
        scan.RealTimeIsEnabled = true;
        scan.ScanningState = ScanningState.Pending;
        scan.StopTime = null;
        await db.SaveChangesAsync(cancellationToken);
        RunInBackground(scan.Id);
        return new ConfigureRtpScanRpcResponse { Result = RpcResponse.ResultType.Success };
    }

    private async Task SetState(string scanId, ScanningState state, string? error = null)
    {
        await using var db = await contextFactory.CreateDbContextAsync();
        var scan = await db.Scans.FirstOrDefaultAsync(s => s.Id == scanId);
        if (scan == null)
        {
            return;
        }

        scan.ScanningState = state;
        if (IsFinished(state))
        {
            scan.StopTime = DateTime.UtcNow;
        }

        if (error != null)
        {
            scan.Errors = [.. scan.Errors ?? [], error];
        }

        await db.SaveChangesAsync();
    }
}
