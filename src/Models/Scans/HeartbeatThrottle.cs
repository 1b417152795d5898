using System.Diagnostics;

namespace Jalridex.Mddso.Api.Models.Scans;

/// <summary>
/// Rate-limits progress heartbeats of a long transfer: <see cref="ShouldUpdate"/> answers true on
/// the first call and then at most once per <see cref="Interval"/>. Not thread-safe; one instance
/// per transfer loop.
/// </summary>
public sealed class HeartbeatThrottle
{
    /// <summary>
    /// Default time between two heartbeats.
    /// </summary>
    public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(2);

    private readonly Stopwatch stopwatch = new();

    public HeartbeatThrottle()
        : this(DefaultInterval)
    {
    }

    public HeartbeatThrottle(TimeSpan interval)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(interval, TimeSpan.Zero);
        Interval = interval;
    }

    /// <summary>
    /// Least time between two heartbeats.
    /// </summary>
    public TimeSpan Interval { get; }

    /// <summary>
    /// True when a heartbeat is due now; the next one is then due after <see cref="Interval"/>.
    /// </summary>
    public bool ShouldUpdate()
    {
        if (stopwatch.IsRunning && stopwatch.Elapsed < Interval)
        {
            return false;
        }

        stopwatch.Restart();
        return true;
    }
}
