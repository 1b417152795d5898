using Jalridex.Mddso.Api.Constants;

namespace Jalridex.Mddso.Api;

/// <summary>
/// Names of the authorization policies, for use in <c>[Authorize(Policy = ...)]</c>.
/// </summary>
internal static class AuthorizationConstants
{
    /// <summary>
    /// Policy names; each equals the name the policy is registered under.
    /// </summary>
    internal static class Policy
    {
        public const string HasAdministrativePrivileges = Authentication.Policy.HasAdministrativePrivileges;
        public const string HasActiveLicense = Authentication.Policy.HasActiveLicense;
        public const string HmacOnly = AuthenticationConstants.HmacAuthPolicy;
        public const string ApiKeyOnly = AuthenticationConstants.ApiKeyAuthPolicy;
    }
}
