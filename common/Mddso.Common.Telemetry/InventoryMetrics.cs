using System.Diagnostics.Metrics;

namespace Mddso.Common.Telemetry;

/// <summary>
/// Publishes the latest inventory snapshot as observable gauges on the <see cref="TelemetryMeters.Inventory"/>
/// meter: connections and repositories per protocol category, and active scans. Register as a singleton.
/// </summary>
public sealed class InventoryMetrics
{
    private InventorySnapshot snapshot = new();

    public InventoryMetrics(IMeterFactory meterFactory)
    {
        var meter = meterFactory.Create(TelemetryMeters.Inventory);

        meter.CreateObservableGauge("mdssc.inventory.connections", ObserveConnections, "{connection}",
            "Configured connections per protocol category");
        meter.CreateObservableGauge("mdssc.inventory.repositories", ObserveRepositories, "{repository}",
            "Repositories per protocol category");
        meter.CreateObservableGauge("mdssc.inventory.active_scans", () => Volatile.Read(ref snapshot).ActiveScans, "{scan}",
            "Scans currently running");
    }

    /// <summary>
    /// When the current snapshot was taken; null before the first update.
    /// </summary>
    public DateTimeOffset? LastUpdated { get; private set; }

    /// <summary>
    /// The snapshot the gauges report.
    /// </summary>
    public InventorySnapshot Current => Volatile.Read(ref snapshot);

    /// <summary>
    /// Replaces the reported snapshot.
    /// </summary>
    public void Update(InventorySnapshot newSnapshot)
    {
        ArgumentNullException.ThrowIfNull(newSnapshot);
        Volatile.Write(ref snapshot, newSnapshot);
        LastUpdated = DateTimeOffset.UtcNow;
    }

    private IEnumerable<Measurement<int>> ObserveConnections() =>
        Volatile.Read(ref snapshot).Connections
            .GroupBy(c => c.Category)
            .Select(g => new Measurement<int>(g.Count(), new KeyValuePair<string, object?>("category", g.Key)));

    private IEnumerable<Measurement<int>> ObserveRepositories() =>
        Volatile.Read(ref snapshot).Connections
            .GroupBy(c => c.Category)
            .Select(g => new Measurement<int>(g.Sum(c => c.RepositoryCount), new KeyValuePair<string, object?>("category", g.Key)));
}
