/*
 * Authentication scheme names, policy names, claim types and header names as string constants.
 * JwtBearerScheme and BearerScheme share the value "Bearer", while Bearer is the lowercase
 * "bearer", so comparisons against it are case-sensitive unless the caller says otherwise. The two
 * HubSig entries name the HMAC signature headers, one for each hash algorithm.
 */
namespace Jalridex.Mddso.Api.Constants;

internal static class AuthenticationConstants
{
    public const string AuthenticationScheme = "AuthenticationScheme";

    public const string InvalidScheme = "InvalidScheme";

    public const string ApiKeyScheme = "API Key";

    public const string JwtBearerScheme = "Bearer";

    public const string ApiKey = "ApiKey";

    public const string ApiKeyAuthPolicy = "ApiKeyOnly";

    public const string ClaimApiKeyScope = "scope";

    public const string LocalAuthProvider = "99";

    public const string ClaimAuthProvider = "AuthProvider";

    public const string Bearer = "bearer";
    public const string BearerScheme = "Bearer";

    public const string HmacAuth = nameof(HmacAuth);
    public const string HmacAuthPolicy = "HmacOnly";
    public const string HubSigSha1 = "X-Hub-Signature";
    public const string HubSigSha256 = "X-Hub-Signature-256";
}
