/*
 * Renews a login session by turning a presented access token back into a new one. The principal
 * read from the token supplies the user id, which loads the stored user, and an encrypted UserData
 * claim, which is decrypted to find the stored refresh token. Both must exist, and the token's
 * name, given-name and email claims must still match the stored user. A claim mismatch or an
 * expired refresh token deletes that refresh token and the user's cache entries. Otherwise a new
 * access token is generated first and the refresh token is extended afterwards.
 */
using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Authentication;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Users.RefreshToken;

public class RefreshUserTokenCommandHandler(
    IUserRepository userRepository,
    IAuthTokenRepository tokenRepository,
    IAuthTokenHelper authTokenHelper,
    IManagedAesFactory managedAesFactory,
    ISessionExtender sessionExtender,
    ICacheRepository cacheRepository,
    ILogger<RefreshUserTokenCommandHandler> logger) : IRequestHandler<RefreshUserTokenCommandRequest,
    RefreshUserTokenCommandResponse>
{
    /// <summary>
    /// Every failure path returns the same Error response with the same key and message, so the
    /// caller cannot tell which check failed.
    /// </summary>
    public async Task<RefreshUserTokenCommandResponse> Handle(RefreshUserTokenCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        //validate the token
        ClaimsPrincipal principal;

        try
        {
            // Only SecurityTokenException and ArgumentException become the session-expired error;
            // any other exception from reading the token propagates out of Handle.
            principal = await authTokenHelper.GetPrincipalFromAccessTokenAsync(request.AccessToken);
        }
        catch (SecurityTokenException e)
        {
            logger.LogError(e, "Unable to validate JWT token");
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage =
                    "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }
        catch (ArgumentException ex)
        {
            logger.LogError(ex, "Unable to validate JWT token");
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage =
                    "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        var userId = principal.FindFirstValue(ClaimTypes.NameIdentifier);

        // A missing or blank NameIdentifier claim yields a null user without calling the
        // repository, which later ends in the generic error.
        var user = string.IsNullOrWhiteSpace(userId)
            ? null
            : await userRepository.GetById(userId, cancellationToken);

        var managedAes = managedAesFactory.CreateManagedAes();
        // The UserData claim carries the refresh token string in encrypted, base64 form; the
        // decrypted text is the key used to look up the stored token.
        var decryptedTokenString = managedAes.DecryptUtf8FromBase64(principal.FindFirstValue(ClaimTypes.UserData) ??
                                                                    string.Empty);
        var refreshToken =
            await tokenRepository.GetTokenByTokenString(decryptedTokenString, cancellationToken);

        // Nothing is deleted when the user or refresh token is missing, because there is no stored
        // session to end.
        if (user == null || refreshToken == null)
        {
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage =
                    "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        if (!IsJwtValid(principal, user))
        {
            // A token whose identity claims no longer match the stored user, for example after an
            // email change, ends the session. The refresh token is deleted and the cache entries
            // of the token's owner are cleared.
            await tokenRepository.DeleteToken(refreshToken.Id, cancellationToken);
            await cacheRepository.DeleteCacheEntries(refreshToken.UserId, cancellationToken);
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage =
                    "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        //check if refresh token expired
        if (authTokenHelper.IsAuthTokenExpired(refreshToken))
        {
            //delete session
            await tokenRepository.DeleteToken(refreshToken.Id, cancellationToken);
            // Cache entries are cleared by the refresh token's UserId, the same as on the
            // claim-mismatch path.
            await cacheRepository.DeleteCacheEntries(refreshToken.UserId, cancellationToken);
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage =
                    "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        //generate the new access token
        var jwtToken = await authTokenHelper.GenerateJwtAccessToken(user, refreshToken);
        //extend refresh token
        await sessionExtender.Extend(refreshToken, cancellationToken);

        //set response
        return new()
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            JwtToken = jwtToken
        };
    }

    /// <summary>
    /// Compares the three identity claims with the stored user using ordinal, case-sensitive
    /// string.Equals. A missing claim and a null stored value compare equal. A claim "Ann" against
    /// stored "ann" gives false and ends the session.
    /// </summary>
    private static bool IsJwtValid(ClaimsPrincipal claimsPrincipal, UserComposite user)
    {
        var username = claimsPrincipal.FindFirstValue(ClaimTypes.Name);
        var fullName = claimsPrincipal.FindFirstValue(ClaimTypes.GivenName);
        var email = claimsPrincipal.FindFirstValue(ClaimTypes.Email);
        
        return
            string.Equals(user.UserName, username) &&
            string.Equals(user.FullName, fullName) &&
            string.Equals(user.Email, email);
    }
}
