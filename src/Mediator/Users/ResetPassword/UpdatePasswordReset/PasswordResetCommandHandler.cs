/*
 * Completes a password reset in a fixed sequence of event-bus calls. The stored reset token is
 * looked up by its secure token and validated, and its user id replaces any UserId on the request.
 * All refresh tokens of that user are deleted before the new password is validated, so an invalid
 * password still ends existing sessions. The reset token is kept in that case and stays usable.
 * The next steps run in order: delete the user's reset token, send the password update, publish a
 * completion event, reload the user, write an audit entry and return the user as a DTO.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events.ResetPassword;
using Mddso.Common.Logging;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.RefreshToken;
using Jalridex.Mddso.Api.EventBus.Events.RefreshToken.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Models.Users;
using Jalridex.Mddso.Api.Models.Users.Authentication.Validator;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.UpdatePasswordReset;

public sealed class PasswordResetCommandHandler(
    IAuditLogger auditLogger,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    IValidator<PasswordResetCommandRequest> resetPasswordValidator,
    IValidator<ResetTokenDto> resetTokenValidator)
    : IRequestHandler<PasswordResetCommandRequest, PasswordResetCommandResponse>
{
    /// <summary>
    /// These fields capture the constructor parameters; the class's members refer to them rather
    /// than directly to the parameters.
    /// </summary>
    private IAuditLogger auditLogger = auditLogger;
    private IEventBusService eventBusService = eventBusService;
    private IEventBusTenantProvider tenantProvider = tenantProvider;
    private IValidator<PasswordResetCommandRequest> resetPasswordValidator = resetPasswordValidator;
    private IValidator<ResetTokenDto> resetTokenValidator = resetTokenValidator;

    public async Task<PasswordResetCommandResponse> Handle(PasswordResetCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var resetTokenDetails = await eventBusService.PublishRpc<GetResetTokenRpcEvent, GetResetTokenRpcResponse>(
            new GetResetTokenRpcEvent
            {
                TenantId = tenantProvider.TenantId,
                Input = request.SecureToken,
                QueryType = ResetTokensQueryType.BySecureToken
            }, cancellationToken);

        // The lookup is by secure token alone. An unknown or already deleted token, or one outside
        // its validity window (the rule reset-validate applies), ends the reset with NotFound.
        var resetToken = resetTokenDetails.ResetToken;

        // A missing token and one the validator rejects both give the same NotFound response.
        if (resetToken == null || !(await resetTokenValidator.ValidateAsync(resetToken, cancellationToken)).IsValid)
        {
            return new PasswordResetCommandResponse
            {
                User = null,
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_RESET_TOKEN_INVALID",
                ResponseMessage = "We were unable to reset your password."
            };
        }

        // 2. Extract userId
        var userId = resetToken.UserId;
        // Any client-supplied UserId is overwritten with the token's owner. The later GetById
        // lookup reads request.UserId and so gets this same value.
        request.UserId = userId;

        // 3. Invalidate refresh token (security purpose)
        await eventBusService.PublishRpc<DeleteRefreshTokenRpcEvent, DeleteRefreshTokenRpcResponse>(
            new DeleteRefreshTokenRpcEvent
            {
                TenantId = tenantProvider.TenantId, Input = userId, Type = DeleteRefreshTokenQueryType.ByUserId
            }, cancellationToken);

        var validationResult = await resetPasswordValidator.ValidateAsync(request, cancellationToken);

        // ResponseMessage is the validation result's ToString, which joins the failure messages.
        if (!validationResult.IsValid)
        {
            return new PasswordResetCommandResponse
            {
                User = null,
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_PASSWORD_IS_INVALID",
                ResponseMessage = validationResult.ToString()
            };
        }

        // 4. Call event bus to delete reset token rpc event

        await eventBusService.PublishRpc<DeleteResetTokenRpcEvent, DeleteResetTokenRpcResponse>(
            new DeleteResetTokenRpcEvent { TenantId = tenantProvider.TenantId, UserId = userId }, cancellationToken);

        var updateUserResponse = await eventBusService
            .PublishRpc<UpdateUserEvent, Api.EventBus.Events.User.RpcResponses.UpdateUserResponse>(
                new UpdateUserEvent
                {
                    TenantId = tenantProvider.TenantId,
                    CurrentUserId = userId,
                    UpdateParameters = new()
                    {
                        UserId = userId,
                        NewPassword = request.NewPassword
                    },
                    UpdateType = UpdateType.ResetPassword
                }, cancellationToken);

        // The key and message of a failed update are passed through unchanged.
        if (updateUserResponse.Result != RpcResponse.ResultType.Success)
        {
            return new PasswordResetCommandResponse
            {
                User = null,
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = updateUserResponse.ResponseKey,
                ResponseMessage = updateUserResponse.ResponseMessage
            };
        }

        // The completion event is published only after the update reports success.
        await eventBusService.Publish(new ResetPasswordCompletedEvent
            { TenantId = tenantProvider.TenantId, UserId = userId }, cancellationToken);

        var userDetails = await eventBusService.PublishRpc<GetUserQueryRpcEvent, EventBus.Events.User.RpcResponses.GetUserQueryRpcResponse>(
            new GetUserQueryRpcEvent
            {
                TenantId = tenantProvider.TenantId,
                Input = request.UserId,
                QueryToCall = UserQueryToCall.GetById
            }, cancellationToken);

        // The audit entry uses the reloaded user's name, which may be null if the lookup returned
        // no user.
        await auditLogger.Log(LogLevel.Information, LogType.UpdateCurrentUserPassword,
            userDetails.User?.UserName, " changed his password", cancellationToken);

        return new PasswordResetCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            User = userDetails.User.ConvertToDto()
        };
    }
}
