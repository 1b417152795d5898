/*
 * Activates the product offline from license content supplied in the OfflineActivationDto. The
 * content stream is read fully as text and sent to the license client together with the user info.
 * Any exception while reading or calling the client, including a cancellation, becomes a
 * FailedToActivate result with the exception message. An Ok reply maps to Success, and any other
 * reply result maps to FailedToActivate with the client's message.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdcs.license.client;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Classes;

/// <summary>
/// Command for offline activation of the product.
/// </summary>
/// <param name="logger">Logger instance.</param>
/// <param name="licenseClient">License client instance.</param>
/// <param name="offlineActivationParameters">Parameters for offline activation.</param>
internal sealed class OfflineActivationCommand(ILogger<OfflineActivationCommand> logger,
    ILicenseClient licenseClient,
    OfflineActivationDto offlineActivationParameters) : IActivationCommand
{
    /// <inheritdoc/>
    public async Task<ActivationResultDto> Execute(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ActivationResponse reply;

        try
        {
            // The reader is disposed when the try block ends, and by default that also disposes
            // the stream it wraps.
            using var sr = new StreamReader(offlineActivationParameters.LicenseContent.OpenReadStream());

            var licenseContent = await sr.ReadToEndAsync(cancellationToken);
            reply = await licenseClient.ActivateOffline(new OfflineActivationRequest
            {
                LicenseContent = licenseContent,
                UserInfo = userInfo
            }, cancellationToken);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Failed to activate the product offline.");
            return new ActivationResultDto { Result = ActivationResultDto.ResultType.FailedToActivate, ResponseMessage = "Failed to activate the product. (Error: " + exception.Message + ")" };
        }

        // Unlike online activation, no post-activation validation or event publishing happens on
        // this path.
        if (reply.ActivationResult is ActivationResponse.Types.ActivationResult.Ok)
        {
            return new ActivationResultDto { Result = ActivationResultDto.ResultType.Success, ResponseMessage = reply.ResponseMessage };
        }

        logger.LogError("{OfflineActivationFailedErrorMessage} - {ResponseMessage}", "Failed to activate the product offline.", reply.ResponseMessage);
        return new ActivationResultDto { Result = ActivationResultDto.ResultType.FailedToActivate, ResponseMessage = reply.ResponseMessage };
    }
}
