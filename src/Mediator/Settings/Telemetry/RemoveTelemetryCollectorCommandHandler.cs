/*
 * Removes telemetry collectors by endpoint URL. A blank URL is rejected before the store is
 * touched. Otherwise the settings are read, every collector whose endpoint matches by SameEndpoint
 * is dropped, and the shortened list is saved. If nothing matched, NotFound is returned and
 * nothing is saved.
 */
using Jalridex.Mddso.Api.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Removes the collector with the given endpoint URL. An unknown endpoint is answered with NotFound.
/// </summary>
public sealed class RemoveTelemetryCollectorCommandHandler(
    TelemetrySettingsStore settingsStore,
    ILogger<RemoveTelemetryCollectorCommandHandler> logger)
    : IRequestHandler<RemoveTelemetryCollectorCommandRequest, TelemetryCommandResponse>
{
    public async Task<TelemetryCommandResponse> Handle(RemoveTelemetryCollectorCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Checked outside the try, so a blank URL is answered with Error without reading the store
        // or writing a log entry.
        if (string.IsNullOrWhiteSpace(request.EndpointUrl))
        {
            return new TelemetryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "The collector endpoint URL is required."
            };
        }

        try
        {
            var settings = await settingsStore.Get(cancellationToken);
            var remaining = settings.Collectors
                .Where(c => !TelemetrySettingsStore.SameEndpoint(c.EndpointUrl, request.EndpointUrl))
                .ToList();
            // An unchanged count means no collector matched; for example, three collectors with
            // one match leave two, so the settings are saved, while zero matches leave three and
            // return NotFound.
            if (remaining.Count == settings.Collectors.Count)
            {
                return new TelemetryCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"No telemetry collector with endpoint {request.EndpointUrl} exists."
                };
            }

            // Every matching collector is removed, so collectors that share an endpoint by
            // SameEndpoint all go in one call.
            settings = settings with { Collectors = remaining };
            await settingsStore.Save(settings, cancellationToken);
            logger.LogInformation("Removed telemetry collector {EndpointUrl}", request.EndpointUrl);
            return new TelemetryCommandResponse { Enabled = settings.Enabled, Settings = settings.ToDto() };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to remove telemetry collector {EndpointUrl}", request.EndpointUrl);
            return new TelemetryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to remove the telemetry collector."
            };
        }
    }
}
