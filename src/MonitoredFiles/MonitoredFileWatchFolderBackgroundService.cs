/*
 * Polls a watch root on a timer, enrolls each file with new content as a monitored file, copies
 * its bytes into the artifact store and dispatches scans. ExecuteAsync drives the ticks, and
 * RunSweep wraps each sweep in a distributed lock. SweepWatchFolder walks the tree and skips paths
 * whose length and write time are unchanged, and EnrollIfNew deduplicates by SHA-256 before
 * storing and adding the row. Ungrouped files are scanned at once inside EnrollIfNew, while
 * grouped files are collected and scanned per group after the walk; both go through
 * TriggerAndRecord, which records one run per member.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Hosting;
using Mddso.Common.Constants;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
/// Files dropped under a watch root are enrolled as monitored files and scanned right away, then
/// kept on the regular recurring cadence. The first-level subdirectory under the root is the group name.
/// Each sweep is lease-guarded via MonitoredFilesLeaderLock.
/// </summary>
public class MonitoredFileWatchFolderBackgroundService : BackgroundService
{
    private const string WatchRootEnvironmentVariable = "MDSSC_MONITORED_FILES_WATCH_ROOT";
    private const string IntervalEnvironmentVariable = "MDSSC_MONITORED_FILES_WATCH_INTERVAL_SECONDS";
    private const int DefaultIntervalSeconds = 60;
    private const int DefaultRescanIntervalMinutes = 1440;

    /// <summary>
    /// Owner of every row this service enrolls, and the user passed to the scan trigger.
    /// </summary>
    private static readonly jalridex.mdss.eventbus.common.UserInfo SystemUser = new() { UserId = "System", UserName = "System" };

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly RedLockNet.IDistributedLockFactory _lockFactory;
    private readonly ILogger<MonitoredFileWatchFolderBackgroundService> _logger;

    private static string? WatchRoot => Environment.GetEnvironmentVariable(WatchRootEnvironmentVariable);

    private static TimeSpan Interval
    {
        get
        {
            var raw = Environment.GetEnvironmentVariable(IntervalEnvironmentVariable);
            // A missing, non-numeric, zero or negative value falls back to 60 seconds; for example
            // "30" gives 30 seconds and "0" gives 60.
            return int.TryParse(raw, out var seconds) && seconds > 0 ? TimeSpan.FromSeconds(seconds) : TimeSpan.FromSeconds(DefaultIntervalSeconds);
        }
    }

    // Path -> (length, lastWriteUtc) of files already processed, so quiet ticks are near-free.
    private readonly Dictionary<string, (long Length, DateTime LastWriteUtc)> _seen = new();

    public MonitoredFileWatchFolderBackgroundService(IServiceScopeFactory scopeFactory, RedLockNet.IDistributedLockFactory lockFactory, ILogger<MonitoredFileWatchFolderBackgroundService> logger)
    {
        _scopeFactory = scopeFactory;
        _lockFactory = lockFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // If either setting is missing, the method returns and the service does nothing for the
        // life of the process.
        if (string.IsNullOrWhiteSpace(WatchRoot) || !DiskArtifactStore.IsConfigured)
        {
            _logger.LogInformation("Monitored-file watch folder disabled: watch root or artifact store root not configured");
            return;
        }

        // Interval is read only once, here, so a later change to the variable needs a restart; the
        // first sweep runs one interval after start, not immediately.
        using var timer = new PeriodicTimer(Interval);
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                await RunSweep(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop and the service; any other failure is logged below
                // and the next tick runs as usual.
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Monitored-file watch folder sweep failed");
            }
        }
    }

    private async Task RunSweep(CancellationToken cancellationToken)
    {
        // Sweep mutates the in-memory `_seen` map and triggers scans per path; two nodes walking
        // the same directory would enroll and dispatch the same paths twice. The distributed lock
        // lets only one node run the sweep at a time.
        var ranSweep = await MonitoredFilesLeaderLock.TryRunExclusive(_lockFactory, "mddso:monitored-files:watch-sweep", () => SweepWatchFolder(cancellationToken));
        // False means the lock was not taken, so this node skips the tick and leaves the work to
        // the holder.
        if (!ranSweep)
        {
            _logger.LogDebug("Monitored-file watch folder: another instance holds the sweep lock; skipping this tick");
        }
    }

    private async Task SweepWatchFolder(CancellationToken cancellationToken)
    {
        var root = WatchRoot;
        if (root is null || !Directory.Exists(root))
        {
            return;
        }

        // One scope per sweep, so the scoped repository, store, trigger and tenant provider serve
        // every file in this sweep and are disposed at its end.
        using var scope = _scopeFactory.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IMonitoredFileRepository>();
        var artifactStore = scope.ServiceProvider.GetRequiredService<IArtifactStore>();
        var trigger = scope.ServiceProvider.GetRequiredService<IMonitoredFileScanTrigger>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<jalridex.mdss.eventbus.common.IEventBusTenantProvider>();

        // Ordinal set, so a group that gains several new files in one sweep is scanned once, not
        // once per file.
        var groupsToScan = new HashSet<string>(StringComparer.Ordinal);

        foreach (var path in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var info = new FileInfo(path);
            // A path is skipped only when both length and last-write time match the last
            // successful pass. The map is held in memory only, so after a restart every file is
            // hashed again, and the SHA-256 check in EnrollIfNew keeps them from being enrolled
            // twice.
            if (_seen.TryGetValue(path, out var known) && known.Length == info.Length && known.LastWriteUtc == info.LastWriteTimeUtc)
            {
                continue;
            }

            try
            {
                var groupName = await EnrollIfNew(root, path, repository, artifactStore, trigger, tenantProvider.TenantId, cancellationToken);
                if (groupName is not null)
                {
                    groupsToScan.Add(groupName);
                }

                // Recorded only after EnrollIfNew returns, including when it found a known hash; a
                // failure leaves the path out, so the next sweep tries it again.
                _seen[path] = (info.Length, info.LastWriteTimeUtc);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "Watch folder: failed to enroll {Path}", path);
            }
        }

        foreach (var groupName in groupsToScan)
        {
            // The scan covers whatever the repository lists under the returned group id (for
            // example watch_alpha), not only files enrolled in this sweep; an empty list skips the
            // group.
            var members = await repository.ListByGroup(groupName, cancellationToken);
            if (members.Count == 0)
            {
                continue;
            }

            var displayName = members[0].GroupName ?? members[0].OriginalFileName;
            await TriggerAndRecord(members.ToList(), displayName, repository, trigger, cancellationToken);
        }
    }

    /// <summary>Enrolls a new file. Returns its group id when enrolled as part of a group, else null.</summary>
    private async Task<string?> EnrollIfNew(string root, string path, IMonitoredFileRepository repository, IArtifactStore artifactStore, IMonitoredFileScanTrigger trigger, string tenantId, CancellationToken cancellationToken)
    {
        // Lowercase hex SHA-256 of the content is the dedup key, so identical content under two
        // paths is enrolled only once.
        string sha256;
        await using (var hashStream = File.OpenRead(path))
        {
            var hashBytes = await SHA256.HashDataAsync(hashStream, cancellationToken);
            sha256 = Convert.ToHexString(hashBytes).ToLowerInvariant();
        }

        if (await repository.ExistsBySha256(sha256, cancellationToken))
        {
            return null;
        }

        // For root /watch, the path /watch/alpha/x.bin gives alpha/x.bin with the separator at 5,
        // so the group is alpha and the id is watch_alpha. The path /watch/alpha/beta/x.bin also
        // falls in alpha. The path /watch/x.bin has no separator, so that file is ungrouped.
        var relative = Path.GetRelativePath(root, path);
        var separator = relative.IndexOfAny(['/', '\\']);
        var groupName = separator > 0 ? relative[..separator] : null;
        var groupId = groupName is null ? null : $"watch_{groupName}";
        var now = DateTime.UtcNow;

        // LastRunAt stays null until a run is actually dispatched. NextRunAt is set so the
        // scheduler still picks the row up.
        var monitored = new MonitoredFile
        {
            Id = Guid.CreateVersion7().ToString(),
            OriginalFileName = Path.GetFileName(path),
            Sha256 = sha256,
            WorkflowId = WorkflowConstants.DefaultWorkflowId,
            GroupId = groupId,
            GroupName = groupName,
            Enabled = true,
            RescanIntervalMinutes = DefaultRescanIntervalMinutes,
            OwnerId = SystemUser.UserId,
            TenantId = tenantId,
            CreatedAt = now,
            LastUpdated = now,
            NextRunAt = now.AddMinutes(DefaultRescanIntervalMinutes),
        };

        // The bytes are stored before the row is added, so a failed Put leaves no row and the path
        // is retried on the next sweep.
        await using (var source = File.OpenRead(path))
        {
            monitored.StorageRef = await artifactStore.Put(source, monitored.Id, monitored.OriginalFileName, cancellationToken);
        }

        await repository.Add(monitored, cancellationToken);
        _logger.LogInformation("Watch folder enrolled {FileName} as monitored file {MonitoredFileId} (group {GroupName})", monitored.OriginalFileName, monitored.Id, groupName ?? "-");

        if (groupId is not null)
        {
            return groupId; // grouped members are scanned together by the caller
        }

        await TriggerAndRecord([monitored], monitored.OriginalFileName, repository, trigger, cancellationToken);
        return null;
    }

    private static async Task TriggerAndRecord(List<MonitoredFile> members, string displayName, IMonitoredFileRepository repository, IMonitoredFileScanTrigger trigger, CancellationToken cancellationToken)
    {
        // One timestamp, taken before the trigger call, is used for every run row and every
        // LastRunAt, so all members of one scan share it.
        var now = DateTime.UtcNow;
        var scanId = await trigger.TriggerScan(members, displayName, SystemUser, cancellationToken);
        // A null scan id writes no run rows and leaves LastRunAt unchanged; NextRunAt is never
        // touched here.
        if (scanId is null)
        {
            return;
        }

        foreach (var member in members)
        {
            await repository.AddRun(new MonitoredFileRun
            {
                Id = Guid.CreateVersion7().ToString(),
                MonitoredFileId = member.Id,
                ScanId = scanId,
                RunAt = now,
            }, cancellationToken);

            member.LastRunAt = now;
            await repository.Update(member, cancellationToken);
        }
    }
}
