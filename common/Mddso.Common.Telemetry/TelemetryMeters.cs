namespace Mddso.Common.Telemetry;

/// <summary>
/// Names of the product's meters, for listeners and exporters.
/// </summary>
public static class TelemetryMeters
{
    public const string Inventory = "Mddso.Inventory";

    public const string Scans = "Mddso.Scans";
}
