/*
 * Checks whether a password-reset secure token refers to a reset token that exists and passes
 * validation. An RPC is published on the event bus for the current tenant, asking for the reset
 * token by secure token. The token that comes back is run through the injected FluentValidation
 * validator. A missing token or a failed validation gives Error, and only a valid token gives
 * Success.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.ValidatePasswordReset;

public class ValidatePasswordResetCommandHandler(
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    IValidator<ResetTokenDto> resetTokenValidator)
    : IRequestHandler<ValidatePasswordResetCommandRequest, ValidatePasswordResetCommandResponse>
{
    public async Task<ValidatePasswordResetCommandResponse> Handle(ValidatePasswordResetCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked before the RPC, so a request that is already cancelled never
        // reaches the event bus.
        cancellationToken.ThrowIfCancellationRequested();
        
        //Call Event Bus Inbound B.L.L.
        var getResetTokenRpcResponse = await eventBusService
            .PublishRpc<GetResetTokenRpcEvent, GetResetTokenRpcResponse>(new GetResetTokenRpcEvent()
            {
                TenantId = tenantProvider.TenantId,
                Input = request.SecureToken,
                QueryType = ResetTokensQueryType.BySecureToken
            }, cancellationToken);
        
        // Null should be handled in RpcHandler by returning GetResetTokenRpcResponse.Result = RpcResponse.ResultType.Error.
        // [Required] attribute in PasswordResetToken class should be applied by if (this.User?.PasswordResetToken is null) check in RpcHandler
        var resetToken = getResetTokenRpcResponse.ResetToken;
        // A missing token returns the same bare Error as a failed validation, so the caller cannot
        // tell the two apart.
        if (resetToken is null)
            return new ValidatePasswordResetCommandResponse() { Result = HandlerResponse.ResultType.Error };

        // The rules applied here come from whichever validator is registered for ResetTokenDto,
        // not from this handler.
        var validationResult = await resetTokenValidator.ValidateAsync(resetToken, cancellationToken);

        // Only Result is set in either branch; no response key or message is returned.
        return validationResult.IsValid
            ? new ValidatePasswordResetCommandResponse
            {
                Result = HandlerResponse.ResultType.Success
            }
            : new ValidatePasswordResetCommandResponse() { Result = HandlerResponse.ResultType.Error };
    }
}
