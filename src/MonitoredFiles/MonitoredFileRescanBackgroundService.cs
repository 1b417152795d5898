/*
 * Wakes on a fixed interval and, if disk artifact storage is configured, takes a distributed lock
 * so one instance sweeps per tick. Enabled files are grouped by GroupId, or by their own Id when
 * ungrouped, and the scan trigger is called once per due group. When it returns a scan id, each
 * member gets a run record and its LastRunAt and NextRunAt advanced; when it returns null, the
 * group stays due.
 */
using jalridex.mdss.eventbus.common;
using RedLockNet;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
/// Sweeps for due monitored-file groups every interval and fires one consolidated re-scan per group.
/// The per-group schedule lives in the DB (MonitoredFile.NextRunAt), so it is restart-safe.
/// </summary>
public class MonitoredFileRescanBackgroundService(
    IServiceScopeFactory scopeFactory,
    IDistributedLockFactory lockFactory,
    ILogger<MonitoredFileRescanBackgroundService> logger) : BackgroundService
{
    private static readonly UserInfo SystemUser = new()
    {
        UserId = "System",
        UserName = "System"
    };

    private const string IntervalEnvironmentVariable = "MDSSC_MONITORED_FILES_RESCAN_INTERVAL_SECONDS";
    private const int DefaultIntervalSeconds = 86400; // daily sweep

    private static TimeSpan Interval
    {
        get
        {
            // Non-numeric, zero or negative values fall back to the daily default; "300" gives a
            // five-minute sweep.
            if (int.TryParse(Environment.GetEnvironmentVariable(IntervalEnvironmentVariable), out var seconds) && seconds > 0)
            {
                return TimeSpan.FromSeconds(seconds);
            }
            return TimeSpan.FromSeconds(DefaultIntervalSeconds);
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!DiskArtifactStore.IsConfigured)
        {
            logger.LogInformation("Monitored-file rescan disabled: MDSSC_MONITORED_FILES_ROOT not configured");
            return;
        }

        // Interval is read once here, so a changed environment value needs a restart. The first
        // tick comes one full interval after start, so there is no sweep at startup.
        using var timer = new PeriodicTimer(Interval);
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                await RunSweep(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown to end the loop on shutdown; any other error is logged
                // and the next tick still runs.
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Monitored-file rescan sweep failed");
            }
        }
    }

    private async Task RunSweep(CancellationToken cancellationToken)
    {
        // Returns false without running the sweep when another instance holds the named lock.
        var acquired = await MonitoredFilesLeaderLock.TryRunExclusive(
            lockFactory,
            "mddso:monitored-files:rescan-sweep",
            () => SweepDueGroups(cancellationToken));

        if (!acquired)
        {
            logger.LogDebug("Monitored-file rescan: another instance holds the sweep lock; skipping this tick");
        }
    }

    private async Task SweepDueGroups(CancellationToken cancellationToken)
    {
        using var scope = scopeFactory.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IMonitoredFileRepository>();
        var trigger = scope.ServiceProvider.GetRequiredService<IMonitoredFileScanTrigger>();

        var enabled = await repository.ListEnabled(cancellationToken);
        var now = DateTime.UtcNow;
        // Three ungrouped files and two files in group "g1" give four groups. A null NextRunAt
        // counts as due, and one due member makes the whole group due, so every member is
        // rescanned and rescheduled together.
        var dueGroups = enabled
            .GroupBy(f => f.GroupId ?? f.Id)
            .Where(g => g.Any(f => f.NextRunAt == null || f.NextRunAt <= now))
            .ToList();

        if (dueGroups.Count == 0)
        {
            return;
        }

        logger.LogInformation("Monitored-file rescan sweep: {Count} group(s) due", dueGroups.Count);

        foreach (var group in dueGroups)
        {
            var members = group.ToList();
            // The display name comes from the first member in NextRunAt order, preferring the
            // group name.
            var displayName = members[0].GroupName ?? members[0].OriginalFileName;

            // An exception from the trigger, such as a failed staging copy, leaves this loop and
            // skips the remaining groups until the next tick.
            var scanId = await trigger.TriggerScan(members, displayName, SystemUser, cancellationToken);
            if (scanId == null)
            {
                continue; // no usable workflow/bytes — leave the group due for the next sweep
            }

            foreach (var member in members)
            {
                await repository.AddRun(new MonitoredFileRun
                {
                    Id = Guid.CreateVersion7().ToString(),
                    MonitoredFileId = member.Id,
                    ScanId = scanId,
                    RunAt = now
                }, cancellationToken);

                member.LastRunAt = now;
                // All members share the same now, taken before any scan starts; members with
                // different intervals get different next times but still run together whenever any
                // one of them is due.
                member.NextRunAt = now.AddMinutes(member.RescanIntervalMinutes);
                await repository.Update(member, cancellationToken);
            }
        }
    }
}
