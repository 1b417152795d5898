using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Jalridex.Mddso.Api.Authentication.Handlers;

/// <summary>
/// Handler of the scheme a request falls to when it carries no credentials the gateway knows (no
/// API key, signature, bearer token or hub access token). It authenticates nobody: the request stays
/// anonymous, so [AllowAnonymous] endpoints still answer and protected ones are challenged with 401.
/// </summary>
internal sealed class InvalidAuthenticationHandler(
    IOptionsMonitor<InvalidAuthenticationOptions> options,
    ILoggerFactory loggerFactory,
    UrlEncoder encoder)
    : AuthenticationHandler<InvalidAuthenticationOptions>(options, loggerFactory, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        Logger.LogDebug("No supported credentials on {Method} {Path}", Request.Method, Request.Path);
        return Task.FromResult(AuthenticateResult.NoResult());
    }
}
