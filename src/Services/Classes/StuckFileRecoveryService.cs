/*
 * Runs one recovery pass over scans that have been running longer than a configured threshold.
 * Sweep finds and logs those scans, then repairs their quiet stuck files that have a terminal
 * remediation decision. After that it reports the stuck files it leaves unrepaired. Both steps use
 * the same scan ids and quiet period, and each repair candidate is evicted from the file cache.
 */
using Microsoft.Extensions.Options;
using Jalridex.Mddso.Api.Configuration;
using Jalridex.Mddso.Api.Repositories;
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Services.Classes;

public class StuckFileRecoveryService(
    IStuckFileRecoveryRepository repository,
    ICachedProvider<FileDto> fileCache,
    IOptions<StuckFileRecoveryOptions> options,
    ILogger<StuckFileRecoveryService> logger) : IStuckFileRecoveryService
{
    private readonly IStuckFileRecoveryRepository _repository = repository;
    private readonly ICachedProvider<FileDto> _fileCache = fileCache;
    private readonly IOptions<StuckFileRecoveryOptions> _options = options;
    private readonly ILogger<StuckFileRecoveryService> _logger = logger;

    public async Task Sweep(CancellationToken cancellationToken)
    {
        var recovery = _options.Value;

        var scanIds = await _repository.GetStuckRunningScanIds(recovery.ScanRunningThreshold, cancellationToken);
        // When no scan is stuck, the sweep makes no file queries and writes no log entry.
        if (scanIds.Count == 0)
        {
            return;
        }

        _logger.LogWarning(
            "Stuck-file recovery: {ScanCount} scan(s) running longer than {Threshold}: {ScanIds}",
            scanIds.Count, recovery.ScanRunningThreshold, string.Join(", ", scanIds));

        await RepairStuckFiles(scanIds, recovery.FileQuietPeriod, cancellationToken);
        await ReportUnrepairableStuckFiles(scanIds, recovery.FileQuietPeriod, cancellationToken);
    }

    private async Task RepairStuckFiles(IReadOnlyList<string> scanIds, TimeSpan fileQuietPeriod, CancellationToken cancellationToken)
    {
        // Candidates are read first so they can be evicted and logged one by one; the repair is a
        // separate repository call with the same filters that returns only a count.
        var repairable = await _repository.GetRepairableStuckFiles(scanIds, fileQuietPeriod, cancellationToken);
        if (repairable.Count == 0)
        {
            return;
        }

        var repaired = await _repository.RepairStuckFiles(scanIds, fileQuietPeriod, cancellationToken);

        // Drop any read-through entry written while the file was
        // still stuck so its remediation decision becomes visible immediately.
        foreach (var file in repairable)
        {
            // The returned flag is only logged, so a failed invalidation does not stop the loop.
            var cacheInvalidated = await _fileCache.InvalidateEntry(file.Id, cancellationToken);
            _logger.LogWarning(
                "Stuck-file recovery: repair candidate file {FileId} in scan {ScanId} has a terminal remediation decision; cached entry invalidated: {CacheInvalidated}",
                file.Id, file.ScanId, cacheInvalidated);
        }

        // The detection and repair calls are separate, so their counts can differ, for example 3
        // detected and 2 repaired; both numbers are then logged.
        if (repaired != repairable.Count)
        {
            _logger.LogWarning(
                "Stuck-file recovery: repaired {RepairedCount} file(s) while {DetectedCount} were detected",
                repaired, repairable.Count);
        }
    }

    private async Task ReportUnrepairableStuckFiles(IReadOnlyList<string> scanIds, TimeSpan fileQuietPeriod, CancellationToken cancellationToken)
    {
        // These files are only logged, and nothing here changes them.
        var unrepairable = await _repository.GetUnrepairableStuckFiles(scanIds, fileQuietPeriod, cancellationToken);
        foreach (var file in unrepairable)
        {
            _logger.LogWarning(
                "Stuck-file recovery: file {FileId} in scan {ScanId} is stuck InProgress without a terminal remediation decision; not repaired",
                file.Id, file.ScanId);
        }
    }
}
