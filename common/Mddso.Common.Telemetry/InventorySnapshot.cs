namespace Mddso.Common.Telemetry;

/// <summary>
/// The installation inventory at one moment.
/// </summary>
public sealed class InventorySnapshot
{
    public IReadOnlyList<ConnectionInventory> Connections { get; init; } = [];

    public int ActiveScans { get; init; }
}
