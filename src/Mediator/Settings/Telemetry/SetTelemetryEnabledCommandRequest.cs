namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// A mediator request to turn telemetry on or off. It is answered with a TelemetryCommandResponse.
/// </summary>
public sealed class SetTelemetryEnabledCommandRequest : IRequest<TelemetryCommandResponse>
{
    /// <summary>
    /// The requested global telemetry state.
    /// </summary>
    public required bool Enabled { get; init; }
}
