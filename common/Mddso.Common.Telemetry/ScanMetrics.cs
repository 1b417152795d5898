using System.Diagnostics.Metrics;

namespace Mddso.Common.Telemetry;

/// <summary>
/// Scan counters on the <see cref="TelemetryMeters.Scans"/> meter. Register as a singleton.
/// </summary>
public sealed class ScanMetrics
{
    private readonly Counter<long> scansStarted;

    public ScanMetrics(IMeterFactory meterFactory)
    {
        var meter = meterFactory.Create(TelemetryMeters.Scans);
        scansStarted = meter.CreateCounter<long>("mdssc.scans.started", "{scan}", "Scans started");
    }

    /// <summary>
    /// Adds <paramref name="scanCount"/> started scans, tagged with protocol and trigger event.
    /// </summary>
    public void RecordScansStarted(int scanCount, string protocol, string triggerEvent)
    {
        if (scanCount <= 0)
        {
            return;
        }

        scansStarted.Add(scanCount,
            new KeyValuePair<string, object?>("protocol", protocol),
            new KeyValuePair<string, object?>("trigger_event", triggerEvent));
    }
}
