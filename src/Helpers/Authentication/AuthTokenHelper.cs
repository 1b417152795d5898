/*
 * Issues and reads HMAC-SHA256 signed JWT access tokens and creates random refresh tokens for
 * users. GenerateJwtAccessToken looks up the user's license, builds claims that carry the refresh
 * token string in encrypted form plus the license expiration, and signs them with the secret from
 * secretManager. GetPrincipalFromAccessTokenAsync checks tokens against that same secret. Refresh
 * tokens are 32 random bytes with a one-hour expiry, and IsAuthTokenExpired compares an expiry
 * against the current UTC time.
 */
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Authentication;
using Jalridex.Mddso.Api.Authentication.Models;
using Jalridex.Mddso.Api.Factories.Interfaces.Licensing;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Helpers.Authentication;

internal sealed class AuthTokenHelper : IAuthTokenHelper
{
    private readonly ISecretManager secretManager;
    private readonly IManagedAesFactory managedAesFactory;
    private readonly ILicensingCommandFactory licensingCommandFactory;

    public AuthTokenHelper(ISecretManager secretManager, IManagedAesFactory managedAesFactory,
        ILicensingCommandFactory licensingCommandFactory)
    {
        this.secretManager = secretManager;
        this.managedAesFactory = managedAesFactory;
        this.licensingCommandFactory = licensingCommandFactory;
    }

    public async Task<JwtToken> GenerateJwtAccessToken(UserComposite user, AuthToken refreshToken)
    {
        // The license is fetched first because GenerateClaims needs it to build the license
        // expiration claim.
        GetLicenseResultDto licenseDto =
            await licensingCommandFactory.GetLicenseCommand()
                .Execute(new UserInfo { UserId = user.Id, UserName = user.UserName });

        var claims = GenerateClaims(user, refreshToken, licenseDto);

        var tokenHandler = new JwtSecurityTokenHandler();

        string secretKey = await secretManager.GetSecretAsync();

        // The UTF-8 bytes of the secret form the HMAC key. GetPrincipalFromAccessTokenAsync
        // converts the secret the same way, and the two keys must match or validation fails.
        var tokenKey = Encoding.UTF8.GetBytes(secretKey);
        var signingCredentials =
            new SigningCredentials(new SymmetricSecurityKey(tokenKey), SecurityAlgorithms.HmacSha256);

        // Expires is set one hour after the current UTC time and becomes the token's expiry.
        var tokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = signingCredentials,
        };

        var token = tokenHandler.CreateToken(tokenDescriptor);

        var tokenToReturn = new JwtToken
        {
            Token = tokenHandler.WriteToken(token),
        };

        return tokenToReturn;
    }

    public AuthToken GenerateRefreshToken(string userId)
    {
        // 32 random bytes encode to a 44-character Base64 string, made of 11 four-character groups
        // ending in one '=' pad.
        var randomBytes = new byte[32];
        using var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
        rng.GetBytes(randomBytes);

        return new AuthToken
        {
            Id = Guid.NewGuid().ToString(),
            UserId = userId,
            TokenType = jalridex.mdss.core.infrastructure.AuthTokenType.RefreshToken,
            TokenString = Convert.ToBase64String(randomBytes),
            Expires = DateTime.UtcNow.AddHours(1),
        };
    }

    public async Task<ClaimsPrincipal> GetPrincipalFromAccessTokenAsync(string token)
    {
        string secretKey = await secretManager.GetSecretAsync();

        // Only the signature is checked here. A correctly signed token whose expiry has passed
        // still yields a principal, and issuer and audience are ignored.
        var validationParameters = new TokenValidationParameters
        {
            ValidateAudience = false,
            ValidateIssuer = false,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secretKey)),
            ValidateLifetime = false,
        };

        var tokenHandler = new JwtSecurityTokenHandler();
        var claimsPrincipal = tokenHandler.ValidateToken(token, validationParameters, out var jwtSecurityToken);

        // Even after the signature validates, the header algorithm must be HS256, compared
        // case-insensitively. Any other token type or algorithm reaches the throw below.
        if (jwtSecurityToken is JwtSecurityToken jwt && jwt.Header.Alg.Equals(SecurityAlgorithms.HmacSha256,
                StringComparison.InvariantCultureIgnoreCase))
        {
            return claimsPrincipal;
        }

        throw new SecurityTokenException("Invalid token");
    }

    public bool IsAuthTokenExpired(AuthToken token)
    {
        // The comparison is strict, so a token whose Expires equals the current instant still
        // counts as valid.
        return DateTime.UtcNow > token.Expires;
    }

    private IEnumerable<Claim> GenerateClaims(UserComposite user, AuthToken refreshToken, GetLicenseResultDto license)
    {
        var managedAes = managedAesFactory.CreateManagedAes();
        // A missing license or missing expiration falls back to 0 milliseconds before conversion.
        var licenseExpiration = license.License?.Expiration ?? 0;
        var licenseExpirationDateTime = DateTimeHelper.FromUnixTimeMilliseconds(licenseExpiration);

        // The refresh token string is encrypted with a newly created AES instance and
        // Base64-encoded before it goes into the UserData claim. The raw value never appears in
        // the JWT.
        return new[]
        {
            new Claim(ClaimTypes.NameIdentifier, user.Id),
            new Claim(ClaimTypes.Name, user.UserName),
            new Claim(ClaimTypes.GivenName, user.FullName),
            new Claim(ClaimTypes.Email, user.Email),
            new Claim(ClaimTypes.UserData, managedAes.EncryptUtf8ToBase64(refreshToken.TokenString)),
            new Claim(ClaimTypes.Role, user.Role.ToString()),
            new Claim(CustomClaimTypes.LicenseExpiration, licenseExpirationDateTime.ToString(CultureInfo.InvariantCulture)),
        };
    }

    /// <summary>
    /// Holds the claim type names that have no entry in ClaimTypes.
    /// </summary>
    public static class CustomClaimTypes
    {
        /// <summary>
        /// Readers of the token must use this exact string to find the license expiration claim,
        /// which GenerateClaims writes in invariant-culture format.
        /// </summary>
        public const string LicenseExpiration = "https://schemas.yourcompany.com/claims/licenseexpiration";
    }
}
