using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Telemetry;

/// <summary>
/// Takes an inventory snapshot at start and then every interval
/// (<c>MDSSC_TELEMETRY_INVENTORY_INTERVAL_SECONDS</c>, default 300) until the application stops,
/// publishing each through <see cref="InventoryMetrics"/>. A failing snapshot is logged and retried
/// at the next interval.
/// </summary>
public sealed class TelemetryBootstrapper(
    IInventorySnapshotSource snapshotSource,
    InventoryMetrics inventoryMetrics,
    IHostApplicationLifetime applicationLifetime,
    ILogger<TelemetryBootstrapper> logger) : ITelemetryBootstrapper
{
    public const string IntervalVariable = "MDSSC_TELEMETRY_INVENTORY_INTERVAL_SECONDS";

    private int started;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Later calls return immediately, even while the first call is still waiting on its
        // initial refresh.
        if (Interlocked.Exchange(ref started, 1) == 1)
        {
            return;
        }

        var interval = GetInterval();
        // Awaited so the gauges already hold data when StartAsync returns. If the caller's token
        // is cancelled, the exception reaches the caller.
        await Refresh(cancellationToken);

        var stopping = applicationLifetime.ApplicationStopping;
        // The loop runs on ApplicationStopping rather than the caller's token, so it keeps going
        // after StartAsync returns. It is never awaited.
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(interval);
            try
            {
                while (await timer.WaitForNextTickAsync(stopping))
                {
                    await Refresh(stopping);
                }
            }
            catch (OperationCanceledException)
            {
                // Application is stopping.
            }
        }, CancellationToken.None);

        logger.LogInformation("Telemetry started; inventory refreshed every {Interval}", interval);
    }

    private async Task Refresh(CancellationToken cancellationToken)
    {
        try
        {
            var snapshot = await snapshotSource.Gather(cancellationToken);
            inventoryMetrics.Update(snapshot);
            logger.LogDebug("Telemetry inventory: {Connections} connections, {ActiveScans} active scans",
                snapshot.Connections.Count, snapshot.ActiveScans);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Rethrown only when this refresh's own token was cancelled, which ends the loop. Any
            // other failure is logged, and the next tick tries again.
            throw;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Telemetry inventory snapshot failed");
        }
    }

    private static TimeSpan GetInterval()
    {
        var value = Environment.GetEnvironmentVariable(IntervalVariable);
        // A missing, non-numeric, zero or negative value gives 5 minutes; "60" gives one minute.
        return int.TryParse(value, out var seconds) && seconds > 0
            ? TimeSpan.FromSeconds(seconds)
            : TimeSpan.FromMinutes(5);
    }
}
