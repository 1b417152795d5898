namespace Mddso.Common.Telemetry;

/// <summary>
/// Gathers the installation inventory (connections and running scans) on demand.
/// </summary>
public interface IInventorySnapshotSource
{
    Task<InventorySnapshot> Gather(CancellationToken cancellationToken);
}
