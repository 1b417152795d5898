using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
/// Periodically removes leftovers of finished monitored-file scans through the resource tracker. The interval
/// is read from an environment variable (default one hour); nothing runs when no shared folder is configured.
/// </summary>
public class MonitoredFileStagingCleanupBackgroundService : BackgroundService
{
    private const string IntervalEnvironmentVariable = "MDSSC_MONITORED_FILES_CLEANUP_INTERVAL_SECONDS";
    private const int DefaultIntervalSeconds = 3600;

    private readonly IResourceTracker resourceTracker;
    private readonly ILogger<MonitoredFileStagingCleanupBackgroundService> logger;

    public MonitoredFileStagingCleanupBackgroundService(
        IResourceTracker resourceTracker,
        ILogger<MonitoredFileStagingCleanupBackgroundService> logger)
    {
        this.resourceTracker = resourceTracker;
        this.logger = logger;
    }

    /// <summary>
    /// A value that is missing, non-numeric, zero or negative falls back to 3600; for example,
    /// "600" gives 10 minutes and "0" gives one hour.
    /// </summary>
    private static TimeSpan Interval =>
        int.TryParse(Environment.GetEnvironmentVariable(IntervalEnvironmentVariable), out var seconds) && seconds > 0
            ? TimeSpan.FromSeconds(seconds)
            : TimeSpan.FromSeconds(DefaultIntervalSeconds);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!DiskArtifactStore.IsConfigured)
        {
            // No shared folder configured, so there is nothing to clean up.
            logger.LogInformation("Monitored-file staging cleanup disabled: MDSSC_MONITORED_FILES_ROOT not configured");
            return;
        }

        // The interval is read once here, so later variable changes take effect only after
        // restart; the first sweep comes one interval after startup, not at once.
        using var timer = new PeriodicTimer(Interval);
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                // Not run under the leader lock, so every replica runs this sweep.
                var removed = await resourceTracker.CleanupLeftovers(stoppingToken);
                if (removed > 0)
                {
                    logger.LogInformation("Monitored-file staging cleanup: removed leftovers for {Count} finished scan(s)", removed);
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown so cancellation at shutdown ends the loop instead of being logged as a
                // failed sweep.
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure is logged and the loop waits for the next tick.
                logger.LogError(exception, "Monitored-file staging cleanup sweep failed");
            }
        }
    }
}
