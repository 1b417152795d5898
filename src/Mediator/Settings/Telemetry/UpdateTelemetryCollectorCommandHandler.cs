/*
 * Handles the mediator request that changes one stored telemetry collector. The factory checks and
 * builds a collector from the DTO, then the stored settings are read, the entry with the matching
 * endpoint is swapped for the rebuilt one, and the settings are saved and returned as a DTO. A DTO
 * that fails the checks is answered with Error and the factory's message. Other failures except
 * cancellation are logged and answered with a generic Error.
 */
using Jalridex.Mddso.Api.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Replaces the collector with the same endpoint URL by the one built from the DTO. Without a new
/// API key the stored one is kept. An unknown endpoint is answered with NotFound.
/// </summary>
public sealed class UpdateTelemetryCollectorCommandHandler(
    TelemetrySettingsStore settingsStore,
    ITelemetryCollectorFactory collectorFactory,
    ILogger<UpdateTelemetryCollectorCommandHandler> logger)
    : IRequestHandler<UpdateTelemetryCollectorCommandRequest, TelemetryCommandResponse>
{
    public async Task<TelemetryCommandResponse> Handle(UpdateTelemetryCollectorCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // Building first means an invalid DTO throws before the store is read. The lookup
            // below then uses the factory's trimmed endpoint.
            var collector = await collectorFactory.BuildAsync(request.Collector, cancellationToken);
            var settings = await settingsStore.Get(cancellationToken);
            // If several stored collectors match, only the first one is replaced.
            var existing = settings.Collectors
                .FirstOrDefault(c => TelemetrySettingsStore.SameEndpoint(c.EndpointUrl, collector.EndpointUrl));
            if (existing is null)
            {
                return new TelemetryCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"No telemetry collector with endpoint {collector.EndpointUrl} exists."
                };
            }

            var updated = new global::Mddso.Common.Telemetry.MdsscTelemetryCollector
            {
                // The factory always marks its result Custom, so the stored type is kept instead.
                Type = existing.Type,
                EndpointUrl = collector.EndpointUrl,
                MetricProtocol = collector.MetricProtocol,
                ApiKey = collector.ApiKey ?? existing.ApiKey
            };
            // Matching by reference replaces just the found entry and keeps the order of the list.
            settings = settings with
            {
                Collectors = settings.Collectors.Select(c => ReferenceEquals(c, existing) ? updated : c).ToList()
            };
            await settingsStore.Save(settings, cancellationToken);
            logger.LogInformation("Updated telemetry collector {EndpointUrl}", collector.EndpointUrl);
            return new TelemetryCommandResponse { Enabled = settings.Enabled, Settings = settings.ToDto() };
        }
        catch (ArgumentException ex)
        {
            return new TelemetryCommandResponse { Result = HandlerResponse.ResultType.Error, ResponseMessage = ex.Message };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded so that it reaches the caller. The raw request endpoint is
            // logged because the built collector may not exist.
            logger.LogError(ex, "Failed to update telemetry collector {EndpointUrl}", request.Collector.EndpointUrl);
            return new TelemetryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to update the telemetry collector."
            };
        }
    }
}
