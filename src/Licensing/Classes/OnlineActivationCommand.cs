/*
 * Activates the product online with the key from OnlineActivationDto, then checks the activated
 * license before reporting success. An Ok reply triggers ValidateLicenseAfterActivation, which
 * fetches the license and requires a line starting "max_developers: " followed by digits. If that
 * check fails or throws, the validator deactivates the license itself and this command returns
 * FailedToActivate. A LicenseValidationEvent for the tenant is published only after validation
 * passes. A BadRequest reply maps to FailedToActivate, and any other reply result throws
 * ArgumentOutOfRangeException.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdcs.license.client;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.JobDispatcher;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Licensing.Classes;

/// <summary>
/// Command for online activation of the product.
/// </summary>
/// <param name="logger">Logger instance.</param>
/// <param name="licenseClient">License client instance.</param>
/// <param name="eventBusService">EventBus service instance.</param>
/// <param name="tenantProvider">Tenant provider instance</param>
/// <param name="licenseActivationValidator">License activation validator instance.</param>
/// <param name="onlineActivationParameters">Parameters for online activation.</param>
internal sealed class OnlineActivationCommand(ILogger<OnlineActivationCommand> logger,
    ILicenseClient licenseClient, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider,
    ILicenseActivationValidator licenseActivationValidator,
    OnlineActivationDto onlineActivationParameters) : IActivationCommand
{
    /// <inheritdoc/>
    public async Task<ActivationResultDto> Execute(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ActivationResponse reply;

        try
        {
            // Only RpcException is caught around this call; other exceptions from the client reach
            // the caller.
            reply = await licenseClient.ActivateOnline(new OnlineActivationRequest
            {
                ActivationKey = onlineActivationParameters.Key,
                UserInfo = userInfo
            }, cancellationToken);
        }
        catch (Grpc.Core.RpcException exception)
        {
            logger.LogError(exception, "Failed to activate the product online.");
            return new ActivationResultDto { Result = ActivationResultDto.ResultType.FailedToActivate, ResponseMessage = "Failed to activate the product. (Error: " + exception.Message + ")" };
        }

        switch (reply.ActivationResult)
        {
            case ActivationResponse.Types.ActivationResult.Ok:
                var isLicenseValid = await licenseActivationValidator.ValidateLicenseAfterActivation(userInfo, cancellationToken);
                if (!isLicenseValid)
                {
                    logger.LogError("Unable to validate licensing information.");
                    // The validator returns only a boolean, so this fixed message names
                    // MaxDevelopers even when the cause was a missing license, a failed fetch or
                    // an exception.
                    return new ActivationResultDto { Result = ActivationResultDto.ResultType.FailedToActivate, ResponseMessage = "License activation failed: Invalid MaxDevelopers value." };
                }
                // Publishing comes after validation, so no event is raised for a license the
                // validator has just deactivated.
                await eventBusService.Publish(new LicenseValidationEvent { TenantId = tenantProvider.TenantId }, cancellationToken);
                return new ActivationResultDto { Result = ActivationResultDto.ResultType.Success, ResponseMessage = reply.ResponseMessage };

            case ActivationResponse.Types.ActivationResult.BadRequest:
                // The reply's message is returned to the caller but is not included in this log
                // entry.
                logger.LogError("Failed to activate the product online.");
                return new ActivationResultDto { Result = ActivationResultDto.ResultType.FailedToActivate, ResponseMessage = reply.ResponseMessage };

            default:
                throw new ArgumentOutOfRangeException($"Unknown result: {reply.ActivationResult}");
        }
    }
}
