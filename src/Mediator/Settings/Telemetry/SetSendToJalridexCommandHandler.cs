/*
 * Reads the settings, sets the send-to-vendor flag on a copy with the global flag and collectors
 * unchanged, saves the copy and returns it as a DTO; failures other than cancellation are logged
 * and answered with Error.
 */
using Jalridex.Mddso.Api.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Stores whether telemetry is sent to the vendor's cloud, independently of the global flag.
/// </summary>
public sealed class SetSendToJalridexCommandHandler(
    TelemetrySettingsStore settingsStore,
    ILogger<SetSendToJalridexCommandHandler> logger)
    : IRequestHandler<SetSendToJalridexCommandRequest, TelemetryCommandResponse>
{
    public async Task<TelemetryCommandResponse> Handle(SetSendToJalridexCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The with expression applies to the awaited settings, so Save stores the full
            // settings with only SendToJalridexEnabled replaced.
            var settings = await settingsStore.Get(cancellationToken) with
            {
                SendToJalridexEnabled = request.SendToJalridexEnabled
            };
            await settingsStore.Save(settings, cancellationToken);
            logger.LogInformation("Sending telemetry to JALRIDEX {State}", request.SendToJalridexEnabled ? "enabled" : "disabled");
            // The response reports the global flag of the saved settings, which this handler
            // leaves as it was read.
            return new TelemetryCommandResponse { Enabled = settings.Enabled, Settings = settings.ToDto() };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to store the send-to-JALRIDEX flag");
            return new TelemetryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to update the telemetry settings."
            };
        }
    }
}
