namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// A mediator request to switch sending telemetry to the vendor's cloud. It is answered with a
/// TelemetryCommandResponse.
/// </summary>
public sealed class SetSendToJalridexCommandRequest : IRequest<TelemetryCommandResponse>
{
    /// <summary>
    /// The requested send-to-vendor state.
    /// </summary>
    public required bool SendToJalridexEnabled { get; init; }
}
