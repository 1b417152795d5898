namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// A mediator request to read the telemetry settings. It is answered with a GetTelemetryQueryResponse.
/// </summary>
public sealed class GetTelemetryQueryRequest : IRequest<GetTelemetryQueryResponse>
{
}
