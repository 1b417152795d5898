using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Answer of every telemetry settings command: the outcome and, on success, the settings as they
/// are stored afterwards.
/// </summary>
public sealed class TelemetryCommandResponse : HandlerResponse
{
    /// <summary>
    /// Whether telemetry is enabled after the command.
    /// </summary>
    public bool? Enabled { get; init; }

    /// <summary>
    /// The telemetry settings after the command; null when it failed.
    /// </summary>
    public TelemetrySettingsDto? Settings { get; init; }
}
