// Stand-in for the platform's user-management service: the reset-token and refresh-token routes, on
// tables password_reset_tokens and auth_tokens. See UserManagementStandIn.cs.
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.RefreshToken;
using Jalridex.Mddso.Api.EventBus.Events.RefreshToken.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.UserManagement;

internal sealed partial class UserManagementStandIn
{
    /// <summary>
    /// Stores a reset token of an existing user; the user's older reset tokens are replaced.
    /// </summary>
    private async Task<AddResetTokenRpcResponse> AddResetToken(AddResetTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        var dto = request.ResetToken;
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (!await context.Users.AnyAsync(u => u.Id == dto.UserId, cancellationToken))
        {
            return Reply<AddResetTokenRpcResponse>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_USER_NOT_FOUND",
                "The user could not be found.");
        }

        await context.PasswordResetTokens.Where(t => t.UserId == dto.UserId).ExecuteDeleteAsync(cancellationToken);
        context.PasswordResetTokens.Add(new global::Mddso.Common.Data.Entities.PasswordResetToken
        {
            UserId = dto.UserId,
            SecureToken = dto.SecureToken,
            StartValidityTime = dto.StartValidityTime.ToUniversalTime(),
            EndValidityTime = dto.EndValidityTime.ToUniversalTime()
        });
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Reset token stored for user {UserId}.", dto.UserId);
        return Success<AddResetTokenRpcResponse>();
    }

    /// <summary>
    /// Finds a reset token by its secure token; NotFound when there is none.
    /// </summary>
    private async Task<GetResetTokenRpcResponse> GetResetToken(GetResetTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var token = request.QueryType == ResetTokensQueryType.BySecureToken
            ? await context.PasswordResetTokens.AsNoTracking()
                .FirstOrDefaultAsync(t => t.SecureToken == request.Input, cancellationToken)
            : null;
        if (token is null)
        {
            return Reply<GetResetTokenRpcResponse>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_RESET_TOKEN_NOT_FOUND",
                "The reset token could not be found.");
        }

        var response = Success<GetResetTokenRpcResponse>();
        response.ResetToken = new ResetTokenDto
        {
            UserId = token.UserId,
            SecureToken = token.SecureToken,
            StartValidityTime = token.StartValidityTime,
            EndValidityTime = token.EndValidityTime
        };
        return response;
    }

    /// <summary>
    /// Removes every reset token of the user (the reset has been used or replaced).
    /// </summary>
    private async Task<DeleteResetTokenRpcResponse> DeleteResetToken(DeleteResetTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var deleted = await context.PasswordResetTokens.Where(t => t.UserId == request.UserId)
            .ExecuteDeleteAsync(cancellationToken);
        logger.LogInformation("{Count} reset token(s) of user {UserId} deleted.", deleted, request.UserId);
        return Success<DeleteResetTokenRpcResponse>();
    }

    /// <summary>
    /// Deletes refresh tokens by token id, by user, by token string, or every expired one; replies
    /// with how many went.
    /// </summary>
    private async Task<DeleteRefreshTokenRpcResponse> DeleteRefreshToken(DeleteRefreshTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        if (request.Type != DeleteRefreshTokenQueryType.ByExpiredTokens && string.IsNullOrEmpty(request.Input))
        {
            return Reply<DeleteRefreshTokenRpcResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                $"Deleting refresh tokens {request.Type} needs an input.");
        }

        long deleted;
        switch (request.Type)
        {
            case DeleteRefreshTokenQueryType.ById:
                deleted = await authTokenRepository.DeleteToken(request.Input!, cancellationToken) ? 1 : 0;
                break;
            case DeleteRefreshTokenQueryType.ByUserId:
                deleted = await authTokenRepository.DeleteAllByUserId(request.Input!, cancellationToken);
                break;
            case DeleteRefreshTokenQueryType.ByTokenString:
                var token = await authTokenRepository.GetTokenByTokenString(request.Input!, cancellationToken);
                deleted = token is not null && await authTokenRepository.DeleteToken(token.Id, cancellationToken) ? 1 : 0;
                break;
            case DeleteRefreshTokenQueryType.ByExpiredTokens:
            {
                await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
                var now = DateTime.UtcNow;
                deleted = await context.AuthTokens
                    .Where(t => t.TokenType == AuthTokenType.RefreshToken && t.Expires < now)
                    .ExecuteDeleteAsync(cancellationToken);
                break;
            }
            default:
                return Reply<DeleteRefreshTokenRpcResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                    $"Unknown refresh-token deletion '{request.Type}'.");
        }

        logger.LogInformation("{Count} refresh token(s) deleted ({Type}).", deleted, request.Type);
        return new DeleteRefreshTokenRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            DeletedCount = deleted
        };
    }
}
