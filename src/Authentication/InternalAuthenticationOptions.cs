/*
 * Option types for the API-key, HMAC and invalid authentication schemes, each carrying its scheme
 * name as an internal constant; the API-key type derives its default scheme and authentication
 * type from one value.
 */
using Microsoft.AspNetCore.Authentication;

namespace Jalridex.Mddso.Api.Authentication
{
    public sealed class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
    {
        /// <summary>
        /// This is constant interpolation of Scheme, so DefaultScheme equals "API Key" even though
        /// Scheme is declared below it.
        /// </summary>
        internal const string DefaultScheme = $"{Scheme}";
        internal const string Scheme = "API Key";
        internal const string AuthenticationType = Scheme;
    }

	public sealed class HmacAuthenticationOptions : AuthenticationSchemeOptions
    {
        internal const string DefaultScheme = $"HmacAuth";
    }

    public sealed class InvalidAuthenticationOptions : AuthenticationSchemeOptions
    {
        internal const string DefaultInvalidScheme = $"InvalidScheme";
    }
}
