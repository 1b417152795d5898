/*
 * Reads the telemetry settings from the store and returns the global flag together with the
 * settings mapped to a DTO.
 */
using Jalridex.Mddso.Api.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Reads the stored telemetry settings. A failing read is logged and answered with InternalError.
/// </summary>
public sealed class GetTelemetryQueryHandler(
    TelemetrySettingsStore settingsStore,
    ILogger<GetTelemetryQueryHandler> logger)
    : IRequestHandler<GetTelemetryQueryRequest, GetTelemetryQueryResponse>
{
    public async Task<GetTelemetryQueryResponse> Handle(GetTelemetryQueryRequest request, CancellationToken cancellationToken)
    {
        // An already cancelled token throws here before the store is read, and because the catch
        // filter lets OperationCanceledException through, cancellation reaches the caller as an
        // exception rather than as InternalError.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var settings = await settingsStore.Get(cancellationToken);
            return new GetTelemetryQueryResponse
            {
                Enabled = settings.Enabled,
                Settings = settings.ToDto()
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to read the telemetry settings");
            return new GetTelemetryQueryResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "Failed to read the telemetry settings."
            };
        }
    }
}
