namespace Mddso.Common.Telemetry;

/// <summary>
/// Kind of telemetry collector metrics are exported to.
/// </summary>
public enum TelemetryCollectorType
{
    /// <summary>
    /// A collector configured by the user (any OTLP endpoint).
    /// </summary>
    Custom,

    /// <summary>
    /// The vendor's cloud collector.
    /// </summary>
    Jalridex,
}
