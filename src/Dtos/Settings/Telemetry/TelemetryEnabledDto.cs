namespace Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

/// <summary>
/// Request DTO for updating the global telemetry enabled state.
/// </summary>
public sealed record UpdateTelemetryEnabledRequestDto
{
    /// <summary>
    /// Whether to enable telemetry globally.
    /// </summary>
    public required bool Enabled { get; init; }
}

/// <summary>
/// Request DTO for updating the send-to-vendor enabled state.
/// </summary>
public sealed record UpdateSendToJalridexRequestDto
{
    /// <summary>
    /// Whether to enable sending telemetry to the vendor's cloud.
    /// </summary>
    public required bool SendToJalridexEnabled { get; init; }
}
