/*
 * Reads the settings, replaces only the global flag on a copy, saves that copy and returns the
 * saved values; failures other than cancellation are logged and answered with Error.
 */
using Jalridex.Mddso.Api.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Stores the global telemetry flag; the other settings are kept.
/// </summary>
public sealed class SetTelemetryEnabledCommandHandler(
    TelemetrySettingsStore settingsStore,
    ILogger<SetTelemetryEnabledCommandHandler> logger)
    : IRequestHandler<SetTelemetryEnabledCommandRequest, TelemetryCommandResponse>
{
    public async Task<TelemetryCommandResponse> Handle(SetTelemetryEnabledCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // Setting the flag to the value it already has still saves the settings again.
            var settings = await settingsStore.Get(cancellationToken) with { Enabled = request.Enabled };
            await settingsStore.Save(settings, cancellationToken);
            logger.LogInformation("Telemetry {State}", request.Enabled ? "enabled" : "disabled");
            // Enabled and the DTO come from the saved copy, so they show the requested flag
            // alongside the unchanged collectors and send-to-vendor flag.
            return new TelemetryCommandResponse { Enabled = settings.Enabled, Settings = settings.ToDto() };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to store the telemetry enabled flag");
            return new TelemetryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to update the telemetry settings."
            };
        }
    }
}
