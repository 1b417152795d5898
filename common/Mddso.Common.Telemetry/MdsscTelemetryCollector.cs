namespace Mddso.Common.Telemetry;

/// <summary>
/// A configured OTLP collector that metrics are exported to.
/// </summary>
public sealed class MdsscTelemetryCollector
{
    public TelemetryCollectorType Type { get; init; }

    public required string EndpointUrl { get; init; }

    /// <summary>
    /// OTLP protocol for metrics, e.g. "grpc" or "http/protobuf".
    /// </summary>
    public required string MetricProtocol { get; init; }

    public string? ApiKey { get; init; }
}
