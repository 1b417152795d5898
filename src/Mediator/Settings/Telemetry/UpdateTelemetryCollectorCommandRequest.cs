using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// A mediator request to change the collector with the same endpoint URL. It is answered with a
/// TelemetryCommandResponse.
/// </summary>
public sealed class UpdateTelemetryCollectorCommandRequest : IRequest<TelemetryCommandResponse>
{
    /// <summary>
    /// Collector DTO; its EndpointUrl names the collector to change.
    /// </summary>
    public required TelemetryCollectorRequestDto Collector { get; init; }
}
