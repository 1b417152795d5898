using System.Security.Claims;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Authentication.Models;

namespace Jalridex.Mddso.Api.Helpers.Authentication;

/// <summary>
/// Interface to handle user authentication token processes.
/// Generate tokens, get token principals, etc.
/// </summary>
public interface IAuthTokenHelper
{
    /// <summary>
    /// Generate JWT access token for user.
    /// </summary>
    /// <param name="user">UserComposite containing user details</param>
    /// <param name="refreshToken">Refresh token</param>
    /// <returns>Access token and refresh token</returns>
    public Task<JwtToken> GenerateJwtAccessToken(UserComposite user, AuthToken refreshToken);

    /// <summary>
    /// Generate refresh token for user.
    /// </summary>
    /// <param name="userId">User unique ID</param>
    /// <returns>AuthToken containing refresh token properties</returns>
    public AuthToken GenerateRefreshToken(string userId);

    /// <summary>
    /// Attempt to get access token principal from token. Return null for invalid tokens.
    /// </summary>
    /// <returns>Access Principal or null for invalid tokens</returns>
    public Task<ClaimsPrincipal> GetPrincipalFromAccessTokenAsync(string token);

    /// <summary>
    /// Check if authentication token is expired. Returns true if expired, false otherwise. 
    /// </summary>
    /// <param name="token">Auth token being evaluated</param>
    public bool IsAuthTokenExpired(AuthToken token);

}
