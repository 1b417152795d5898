/*
 * Adds a telemetry collector to the stored settings. The factory turns the DTO into a collector,
 * and the current settings are read. The collector is appended and the settings saved only if no
 * existing collector has the same endpoint by SameEndpoint. The response carries the saved
 * settings as a DTO.
 */
using Jalridex.Mddso.Api.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Builds the collector from the DTO and adds it, unless one with the same endpoint URL is
/// already configured.
/// </summary>
public sealed class AddTelemetryCollectorCommandHandler(
    TelemetrySettingsStore settingsStore,
    ITelemetryCollectorFactory collectorFactory,
    ILogger<AddTelemetryCollectorCommandHandler> logger)
    : IRequestHandler<AddTelemetryCollectorCommandRequest, TelemetryCommandResponse>
{
    public async Task<TelemetryCommandResponse> Handle(AddTelemetryCollectorCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var collector = await collectorFactory.BuildAsync(request.Collector, cancellationToken);
            var settings = await settingsStore.Get(cancellationToken);
            // The endpoint of the built collector, not the raw request value, is compared, so the
            // check sees the URL as the factory produced it.
            if (settings.Collectors.Any(c => TelemetrySettingsStore.SameEndpoint(c.EndpointUrl, collector.EndpointUrl)))
            {
                return new TelemetryCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = $"A telemetry collector with endpoint {collector.EndpointUrl} already exists."
                };
            }

            // A new list with the collector appended is set on a copy of the settings, and that
            // whole copy is saved.
            settings = settings with { Collectors = [.. settings.Collectors, collector] };
            await settingsStore.Save(settings, cancellationToken);
            logger.LogInformation("Added telemetry collector {EndpointUrl}", collector.EndpointUrl);
            return new TelemetryCommandResponse { Enabled = settings.Enabled, Settings = settings.ToDto() };
        }
        catch (ArgumentException ex)
        {
            // Any ArgumentException raised in the try returns its own message as the error and is
            // not logged.
            return new TelemetryCommandResponse { Result = HandlerResponse.ResultType.Error, ResponseMessage = ex.Message };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to add telemetry collector {EndpointUrl}", request.Collector.EndpointUrl);
            return new TelemetryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to add the telemetry collector."
            };
        }
    }
}
