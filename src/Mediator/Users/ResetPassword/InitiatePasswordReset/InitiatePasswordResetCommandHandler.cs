/*
 * Starts a password reset for an email address, but only when an SMTP configuration exists and is
 * enabled; otherwise it returns an SMTP-not-enabled error. A registered email gets a new reset
 * token. The token's validity starts at the current UTC time and ends one hour later; the two
 * bounds come from separate DateTime.UtcNow reads. The token is first stored through an RPC, then
 * a ResetPasswordEvent carrying the user id and the same secure token is published. An unknown
 * email and a completed reset both return the same success response.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.InitiatePasswordReset;

public class InitiatePasswordResetCommandHandler(
    IUserQueryFactory userQueryFactory,
    ISmtpRepository smtpRepository,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    ILogger<InitiatePasswordResetCommandHandler> logger)
    : IRequestHandler<InitiatePasswordResetCommandRequest, InitiatePasswordResetCommandResponse>
{
    public async Task<InitiatePasswordResetCommandResponse> Handle(InitiatePasswordResetCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A missing configuration is logged with the requested email. Its response is identical to
        // the disabled case below.
        var smtpConfiguration = await smtpRepository.GetSmtp(cancellationToken);

        if (smtpConfiguration == null)
        {
            logger.LogError("SMTP configuration is null. Cannot initiate password reset for email: {Email}", request.EmailInput);
            return new InitiatePasswordResetCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_SMTP_NOT_ENABLED",
                ResponseMessage =
                    "We are unable to reset your password because you do not have an SMTP server configured."
            };
        }

        var isEnabled = smtpConfiguration.IsEnabled;

        // 2. Check if SMTP is enabled
        if (!isEnabled)
        {
            return new InitiatePasswordResetCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_SMTP_NOT_ENABLED",
                ResponseMessage =
                    "We are unable to reset your password because you do not have an SMTP server configured."
            };
        }

        // 3. Check if user has an email and fetch user object
        var user = await userQueryFactory.CreateGetUserQuery().GetUserByEmail(request.EmailInput, cancellationToken);

        // An unknown e-mail gets the same answer as the success answer below.
        if (user == null)
        {
            return new InitiatePasswordResetCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }

        // 4. Generate a reset token
        var resetToken = new ResetTokenDto
        {
            UserId = user.Id,
            SecureToken = SecureToken.GenerateSecureToken(256),
            StartValidityTime = DateTime.UtcNow,
            EndValidityTime = DateTime.UtcNow.AddHours(1)
        };

        // 5. Insert reset token

        await eventBusService.PublishRpc<AddResetTokenRpcEvent, AddResetTokenRpcResponse>(
            new AddResetTokenRpcEvent
            {
                TenantId = tenantProvider.TenantId,
                ResetToken = resetToken
            }, cancellationToken);

        // This event is published only after the RPC that stores the token has been awaited. Its
        // SecureToken is the stored value, so the published token matches the one later looked up
        // by the reset handler.
        await eventBusService.Publish(new global::Mddso.Common.Events.ResetPassword.ResetPasswordEvent
        {
            TenantId = tenantProvider.TenantId,
            UserId = user.Id,
            SecureToken = resetToken.SecureToken
        }, cancellationToken);

        // Success is returned without checking the reply of the token-storing RPC.
        return new InitiatePasswordResetCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
