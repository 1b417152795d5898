/*
 * Deactivates the product's license through the license client and maps the outcome to a
 * DeactivationResultDto. It deactivates only after a GetLicense call confirms that a license is
 * present. An RpcException from either call becomes a FailedToDeactivate result carrying the
 * exception message instead of propagating. A successful deactivation publishes a
 * LicenseValidationEvent for the current tenant before returning Success.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdcs.license.client;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.JobDispatcher;
using Jalridex.Mddso.Api.Licensing.Extensions;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Licensing.Classes;

/// <summary>
/// Command for deactivating the product.
/// </summary>
/// <param name="logger">Logger instance.</param>
/// <param name="licenseClient">License client instance.</param>
/// <param name="eventBusService">EventBus service instance.</param>
/// <param name="tenantProvider">Tenant provider instance</param>
internal sealed class DeactivationCommand(ILogger<DeactivationCommand> logger,
    ILicenseClient licenseClient, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider) : IDeactivationCommand
{
    /// <inheritdoc/>
    public async Task<DeactivationResultDto> Execute(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Declared outside the try so the switch below can read it; every path through the try
        // either assigns it or returns.
        DeactivationResponse reply;

        try
        {
            var licenseInfoResponse = await licenseClient.GetLicense(new GetLicenseRequest(), cancellationToken);
            // IsEmpty is true only when both the activation key and the license content are null
            // or whitespace, so a response carrying just one of them still goes on to
            // deactivation.
            if (licenseInfoResponse == null || licenseInfoResponse.IsEmpty())
            {
                logger.LogError("No license found to deactivate");
                return new DeactivationResultDto { Result = DeactivationResultDto.ResultType.NotFound, ResponseMessage = "No license found to deactivate" };
            }

            reply = await licenseClient.Deactivate(new DeactivationRequest { UserInfo = userInfo }, cancellationToken);
        }
        catch (Grpc.Core.RpcException exception)
        {
            // Only gRPC failures are caught here; any other exception from the license client
            // reaches the caller.
            logger.LogError(exception, "Unable to deactivate the product.");
            return new DeactivationResultDto { Result = DeactivationResultDto.ResultType.FailedToDeactivate, ResponseMessage = "Unable to deactivate the product. (Error: " + exception.Message + ")" };
        }

        switch (reply.DeactivationResult)
        {
            case DeactivationResponse.Types.DeactivationResult.Ok:
                // The event is published before Success is returned, so if publishing throws, the
                // caller gets the exception even though deactivation has already gone through.
                await eventBusService.Publish(new LicenseValidationEvent { TenantId = tenantProvider.TenantId }, cancellationToken);
                return new DeactivationResultDto { Result = DeactivationResultDto.ResultType.Success, ResponseMessage = reply.ResponseMessage };
            case DeactivationResponse.Types.DeactivationResult.BadRequest:
                logger.LogError("Failed to deactivate product - {err}", reply.ResponseMessage);
                return new DeactivationResultDto { Result = DeactivationResultDto.ResultType.FailedToDeactivate, ResponseMessage = reply.ResponseMessage };
            default:
                throw new ArgumentOutOfRangeException($"Unknown response type: {reply.DeactivationResult}");
        }
    }
}
