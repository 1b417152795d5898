/*
 * Wraps a telemetry collector DTO as a MediatR request that yields a TelemetryCommandResponse.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

public class AddTelemetryCollectorCommandRequest : IRequest<TelemetryCommandResponse>
{
    /// <summary>
    /// Collector DTO
    /// </summary>
    public required TelemetryCollectorRequestDto Collector { get; init; }
}
