/*
 * Logs a user in. Validation must pass first, and it may itself extend the backoff. The user is
 * then loaded again by username or email, and a refresh token is generated and stored. An access
 * JWT is built from the user and that refresh token. The login delay is reset before a success
 * response carrying the token is returned.
 */
using Mddso.Common.Data.Repositories;
using MediatR;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Mediator.Users.Helpers;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Users.LoginUser;

public class LoginUserCommandHandler(
    IUserRepository userRepository,
    IAuthTokenRepository tokenRepository,
    IAuthTokenHelper authTokenHelper,
    IValidateUserHelper validateUserHelper,
    ILoginDelayHandler loginDelayHandler
) : IRequestHandler<LoginUserCommandRequest, LoginUserCommandResponse>
{
    public async Task<LoginUserCommandResponse> Handle(LoginUserCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var validationResult = await validateUserHelper.Validate(request, cancellationToken);
        // All validation failures share one response key; the detail text comes from
        // ValidationResult.ErrorMessage.
        if (!validationResult.IsValid)
        {
            return new LoginUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = validationResult.ErrorMessage
            };
        }

        var user = await userRepository.GetByUsername(request.Username, cancellationToken) ??
                   await userRepository.GetByEmail(request.Username, cancellationToken);

        if (user is null)
        {
            return new LoginUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "User not found"
            };
        }

        var refreshToken = authTokenHelper.GenerateRefreshToken(user.Id);
        // The refresh token is stored before the JWT that is built from it is generated.
        await tokenRepository.AddToken(refreshToken, cancellationToken);

        var jwtToken = await authTokenHelper.GenerateJwtAccessToken(user, refreshToken);

        // The delay is cleared only after the tokens are issued, so an exception earlier in this
        // method leaves the backoff state unchanged.
        await loginDelayHandler.ResetLoginDelayTime(user, cancellationToken);

        return new LoginUserCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            JwtToken = jwtToken
        };
    }
}
