/*
 * Logs a user out after confirming the user exists, by removing every stored auth token for the
 * user and then the user's cache entries. An unknown id returns an error response without touching
 * either store.
 */
using MediatR;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Users.LogoutUser;

public class LogoutUserCommandHandler(
    IUserRepository userRepository,
    IAuthTokenRepository tokenRepository,
    Repositories.ICacheRepository cacheRepository
) : IRequestHandler<LogoutUserCommandRequest, LogoutUserCommandResponse>
{
    public async Task<LogoutUserCommandResponse> Handle(LogoutUserCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var user = await userRepository.GetById(request.UserId, cancellationToken);
        if (user is null)
        {
            return new LogoutUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = $"UserDto with id {request.UserId} not found"
            };
        }

        // Tokens are deleted before the cache is cleared; if token deletion throws, the cache
        // entries remain.
        await tokenRepository.DeleteAllByUserId(user.Id, cancellationToken);
        await cacheRepository.DeleteCacheEntries(user.Id, cancellationToken);

        return new LogoutUserCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = $"UserDto {user.UserName} successfully logged out"
        };
    }
}
