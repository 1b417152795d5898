namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// A mediator request to remove the collector with the given endpoint URL. It is answered with a
/// TelemetryCommandResponse.
/// </summary>
public sealed class RemoveTelemetryCollectorCommandRequest : IRequest<TelemetryCommandResponse>
{
    /// <summary>
    /// Endpoint URL of the collector to remove.
    /// </summary>
    public required string EndpointUrl { get; init; }
}
