using RedLockNet;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
/// Redis-backed leader election for the monitored-files sweeps: with several replicas running, a sweep
/// executes in only one replica per cycle.
/// </summary>
public static class MonitoredFilesLeaderLock
{
    // Expiry self-heals a crashed leader.
    private static readonly TimeSpan Expiry = TimeSpan.FromSeconds(30);

    /// <summary>Lock key per sweep — different sweeps may run concurrently on different replicas.</summary>
    public const string RescanResource = "mddso:monitored-files:rescan-sweep";

    public const string WatchFolderResource = "mddso:monitored-files:watch-sweep";

    /// <summary>
    /// Runs <paramref name="action"/> only if this replica wins the lock for <paramref name="resource"/>;
    /// returns false (no-op) when another replica holds it — the caller just waits for its next cycle.
    /// </summary>
    public static async Task<bool> TryRunExclusive(
        IDistributedLockFactory lockFactory, string resource, Func<Task> action)
    {
        // Disposal releases the lock, even when the action throws.
        await using var redLock = await lockFactory.CreateLockAsync(resource, Expiry);
        if (!redLock.IsAcquired)
        {
            // No retry or wait: a lost race just skips this cycle.
            return false;
        }

        // Exceptions from the action propagate to the caller after the lock is released.
        await action();
        return true;
    }
}
