using Mddso.Common.Telemetry;

namespace Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

/// <summary>
/// DTO representing a collector's configuration (without exposing the actual API key value).
/// </summary>
public sealed record TelemetryCollectorDto
{
    /// <summary>
    /// The collector type.
    /// </summary>
    public required TelemetryCollectorType Type { get; init; }

    /// <summary>
    /// The OTLP endpoint URL.
    /// </summary>
    public required string EndpointUrl { get; init; }

    /// <summary>
    /// The OTLP protocol used for metrics export.
    /// </summary>
    public required string MetricProtocol { get; init; }

    /// <summary>
    /// Whether an API key has been configured (true/false only, never exposes the actual value).
    /// </summary>
    public required bool HasApiKey { get; init; }
}

/// <summary>
/// Request DTO for updating a collector's configuration.
/// </summary>
public sealed record TelemetryCollectorRequestDto
{
    /// <summary>
    /// The OTLP endpoint URL.
    /// </summary>
    public required string EndpointUrl { get; init; }

    /// <summary>
    /// The OTLP protocol used for metrics export.
    /// </summary>
    public required string MetricProtocol { get; init; }

    /// <summary>
    /// The API key for authentication. Optional.
    /// </summary>
    public string? ApiKey { get; init; }
}

/// <summary>
/// DTO representing telemetry settings.
/// </summary>
public sealed record TelemetrySettingsDto
{
    /// <summary>
    /// Whether sending telemetry to the vendor's cloud is enabled.
    /// </summary>
    public required bool SendToJalridexEnabled { get; init; }

    /// <summary>
    /// List of configured telemetry collectors.
    /// </summary>
    public required IReadOnlyList<TelemetryCollectorDto> Collectors { get; init; }
}
