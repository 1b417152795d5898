using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// The stored telemetry settings: the global flag, sending to the vendor and the collectors
/// (API keys shown only as present or not).
/// </summary>
public sealed class GetTelemetryQueryResponse : HandlerResponse
{
    /// <summary>
    /// Whether telemetry is enabled globally.
    /// </summary>
    public bool Enabled { get; init; }

    /// <summary>
    /// Sending to the vendor and the configured collectors.
    /// </summary>
    public TelemetrySettingsDto? Settings { get; init; }
}
