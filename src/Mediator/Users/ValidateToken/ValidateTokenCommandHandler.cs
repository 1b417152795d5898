/*
 * Confirms that an access token still stands for a live session, and extends that session when it
 * does. The auth token helper turns the access token into a ClaimsPrincipal. Its NameIdentifier
 * claim selects the user. Its UserData claim holds an AES-encrypted refresh token string, which is
 * decrypted and looked up in the token repository. The request is rejected if the token cannot be
 * read, the user or stored token is missing, the username or email claims no longer match the
 * stored user, or the stored token has expired. The last two cases also delete the stored token
 * and the user's cache entries.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Logging;
using MediatR;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Authentication;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Repositories;
using jalridex.mdss.database.common;
using Microsoft.IdentityModel.Tokens;

namespace Jalridex.Mddso.Api.Mediator.Users.ValidateToken;

public class ValidateTokenCommandHandler : IRequestHandler<ValidateTokenCommandRequest, ValidateTokenCommandResponse>
{
    private IUserRepository _userRepository;
    private IAuthTokenRepository _tokenRepository;
    private IAuthTokenHelper _authTokenHelper;
    private IManagedAesFactory _managedAesFactory;
    private ICacheRepository _cacheRepository;
    private ILogger<ValidateTokenCommandHandler> _logger;
    private ISessionExtender _sessionExtender;

    public ValidateTokenCommandHandler(IUserRepository userRepository, IAuthTokenRepository tokenRepository,
        IAuthTokenHelper authTokenHelper, IManagedAesFactory managedAesFactory, ICacheRepository cacheRepository, ILogger<ValidateTokenCommandHandler> logger,
        ISessionExtender sessionExtender)
    {
        _userRepository = userRepository;
        _tokenRepository = tokenRepository;
        _authTokenHelper = authTokenHelper;
        _managedAesFactory = managedAesFactory;
        _cacheRepository = cacheRepository;
        _logger = logger;
        _sessionExtender = sessionExtender;
    }

    public async Task<ValidateTokenCommandResponse> Handle(ValidateTokenCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Validate the expired token and get ClaimsPrincipal
        ClaimsPrincipal principal;
        // Only SecurityTokenException is turned into an error response; any other exception from
        // the helper propagates to the caller.
        try
        {
            principal = await _authTokenHelper.GetPrincipalFromAccessTokenAsync(request.AccessToken);
        }
        catch (SecurityTokenException e)
        {
            _logger.LogError(e, "Unable to validate JWT token");
            return new ValidateTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // Get the username and userid from the ClaimsPrincipal
        string? userId = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        // A missing or blank NameIdentifier skips the database call and leaves user null, but
        // decryption and the token lookup still run before the combined null check.
        UserComposite? user = string.IsNullOrWhiteSpace(userId) ? null : await _userRepository.GetById(userId, cancellationToken);
        
        // Stored AuthTokens are encrypted, we need to decrypt the token before using it
        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();
        // A missing UserData claim falls back to an empty string instead of passing null to the
        // decryptor.
        string refreshToken = managedAes.DecryptUtf8FromBase64(principal.FindFirstValue(ClaimTypes.UserData) ?? string.Empty);

        // The lookup uses the decrypted string, so the stored token must match that plaintext
        // exactly.
        AuthToken? tokenEntity = await _tokenRepository.GetTokenByTokenString(refreshToken, cancellationToken);

        // If the user or the refresh token is not found return error
        if (user == null || tokenEntity == null)
        {
            // All rejections share this key and message, so the caller cannot tell which check
            // failed.
            return new ValidateTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // Is the username and email still valid?
        if (!IsJwtValid(principal, user))
        {
            // Delete the refresh token
            await _tokenRepository.DeleteToken(tokenEntity.Id, cancellationToken);

            // Delete cache entries
            await _cacheRepository.DeleteCacheEntries(tokenEntity.UserId, cancellationToken);

            // The stored refresh token and the user's cache entries were deleted just before this
            // return, so a later call carrying the same refresh token fails at the lookup instead.
            return new ValidateTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // Is the refresh token still valid?
        if (_authTokenHelper.IsAuthTokenExpired(tokenEntity))
        {
            // Delete the refresh token
            await _tokenRepository.DeleteToken(tokenEntity.Id, cancellationToken);

            // Delete cache entries
            await _cacheRepository.DeleteCacheEntries(tokenEntity.UserId, cancellationToken);

            // The same cleanup as the claim-mismatch case runs before this return, which removes
            // the expired token row.
            return new ValidateTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // Extend session
        // We just had a successful authentication so try to extend session
        await _sessionExtender.Extend(tokenEntity, cancellationToken);


        // Success is returned only after the session extension has been awaited.
        return new ValidateTokenCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }

    /// <summary>
    /// string.Equals compares ordinally and is case-sensitive. For example, a stored username
    /// "UserA" against a claim "usera" returns false. A missing claim (null) fails against any
    /// non-null stored value. Both the username and the email must match.
    /// </summary>
    private static bool IsJwtValid(ClaimsPrincipal claimsPrincipal, UserComposite user)
    {
        // Get the username from ClaimsPrincipal and compare to the one retrieved from the database
        string? tokenUsername = claimsPrincipal.FindFirstValue(ClaimTypes.Name);
        string? tokenUserEmail = claimsPrincipal.FindFirstValue(ClaimTypes.Email);

        // If either the username or the email claim doesnt match return false
        return string.Equals(user.UserName, tokenUsername) && string.Equals(user.Email, tokenUserEmail);
    }
}
