using Microsoft.AspNetCore.Authentication;
using Jalridex.Mddso.Api.Authentication.Handlers;

namespace Jalridex.Mddso.Api.Authentication;

/// <summary>
/// Registers the gateway's own authentication schemes under the names the policy scheme forwards
/// to: "API Key", "HmacAuth" and "InvalidScheme".
/// </summary>
public static class AuthenticationBuilderExtensions
{
    /// <summary>
    /// API keys sent in the "ApiKey" header.
    /// </summary>
    public static AuthenticationBuilder AddApiKeyAuthentication(this AuthenticationBuilder builder,
        Action<ApiKeyAuthenticationOptions> configureOptions) =>
        builder.AddScheme<ApiKeyAuthenticationOptions, ApiKeyAuthenticationHandler>(
            ApiKeyAuthenticationOptions.DefaultScheme, configureOptions);

    /// <summary>
    /// Webhook calls signed with an HMAC ("X-Hub-Signature-256" or "X-Hub-Signature" header).
    /// </summary>
    public static AuthenticationBuilder AddHmacAuthentication(this AuthenticationBuilder builder,
        Action<HmacAuthenticationOptions> configureOptions) =>
        builder.AddScheme<HmacAuthenticationOptions, HmacAuthenticationHandler>(
            HmacAuthenticationOptions.DefaultScheme, configureOptions);

    /// <summary>
    /// Requests without any supported credentials; they stay anonymous.
    /// </summary>
    public static AuthenticationBuilder AddInvalidAuthenticationSupport(this AuthenticationBuilder builder,
        Action<InvalidAuthenticationOptions> configureOptions) =>
        builder.AddScheme<InvalidAuthenticationOptions, InvalidAuthenticationHandler>(
            InvalidAuthenticationOptions.DefaultInvalidScheme, configureOptions);
}
