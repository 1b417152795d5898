/*
 * Authenticates webhook-style requests by HMAC. The user id is the last segment of the
 * base64-decoded "routeParameter" route value. That user's record and decrypted API key are
 * fetched while the request body is buffered. The body bytes are then checked against a signature
 * header with the key as secret. On success the principal carries the user id and the user's role.
 * Requests with no usable signature header get NoResult, while malformed routes, missing secrets
 * and bad signatures get Fail.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Extensions;
using MediatR;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Jalridex.Mddso.Api.Configuration.Settings;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKey;
using System;
using System.IO;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using static Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKey.GetApiKeyCommandResponse;

namespace Jalridex.Mddso.Api.Authentication.Handlers;

internal sealed class HmacAuthenticationHandler : AuthenticationHandler<HmacAuthenticationOptions>
{
    private IMediator _mediator;
    private IUserQueryFactory _userQueryFactory;

    private IHmacAuthHelper _hmacAuthHelper;
    private const int Last = 1;
    /// <summary>
    /// For example, "a/b/user42" splits into three parts and yields "user42", while "a/user42" (two
    /// parts) or "a/b/" (empty last part) is rejected.
    /// </summary>
    private const int MinRoutePartsRequired = 3;

    public HmacAuthenticationHandler(IMediator mediator, IOptionsMonitor<HmacAuthenticationOptions> o, ILoggerFactory log,
        UrlEncoder enc, IUserQueryFactory userQueryFactory, IHmacAuthHelper hmacAuthHelper) : base(o, log, enc)
    {
        _mediator = mediator;
        _userQueryFactory = userQueryFactory;
        _hmacAuthHelper = hmacAuthHelper;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        foreach (var header in Request.Headers)
        {
            Logger.LogDebug("Header: {Header}", header.Key);
        }

        // A missing route value becomes an empty string, which decodes and splits into too few
        // parts and so fails below.
        var encodedRouteParam = Context.GetRouteData().Values["routeParameter"]?.ToString() ?? "";
        Logger.LogDebug("routeParameter (encoded): {Encoded}", encodedRouteParam);

        var decodedRoutePath = encodedRouteParam!.DecodeFromBase64();
        Logger.LogDebug("routeParameter (decoded): {Decoded}", decodedRoutePath);

        var routeParts = decodedRoutePath.Split('/');
        if (routeParts.Length < MinRoutePartsRequired || string.IsNullOrWhiteSpace(routeParts[^Last]))
        {
            return AuthenticateResult.Fail("Invalid route parameter: userId missing or malformed.");
        }

        var userId = routeParts[^Last];
        if (string.IsNullOrWhiteSpace(userId))
        {
            return AuthenticateResult.Fail("Missing userId");
        }
        // The user and key lookups start here without being awaited, so they run while the body is
        // being read.
        var getUserByIdTask = _userQueryFactory.CreateGetUserQuery().GetUserById(userId);

        var getApiKeyCommand = new GetApiKeyCommandRequest
        {
            UserId = userId
        };

        var getApiKeyCommandTask = _mediator.Send(getApiKeyCommand);

        // Buffering lets the body be read here and then rewound, so the endpoint still receives
        // the full body.
        Request.EnableBuffering();

        byte[] bodyBytes;
        using (var ms = new MemoryStream())
        {
            await Request.Body.CopyToAsync(ms, Context.RequestAborted);
            bodyBytes = ms.ToArray();
            Request.Body.Position = 0;
        }

        // The user may be null; the role claim then falls back to "Invalid" below.
        var user = await getUserByIdTask;

        var secretKeyResult = await getApiKeyCommandTask;
        // This check comes before the signature check, so a request without a signature still gets
        // Fail when no secret is found.
        if (secretKeyResult.Result != ApiKeyCommandResponseResult.Ok || string.IsNullOrWhiteSpace(secretKeyResult.DecryptedApiKey))
        {
            Logger.LogWarning("Failed to get API key for userId: {UserId}", userId);
            return AuthenticateResult.Fail("User secret not found !");
        }

        // X-Hub-Signature-256 is preferred; X-Hub-Signature is used only when it begins with
        // "sha256=", in any letter case.
        var signatureHeader = Request.Headers["X-Hub-Signature-256"].ToString();
        if (string.IsNullOrEmpty(signatureHeader))
        {
            var fallback = Request.Headers["X-Hub-Signature"].ToString();
            if (!string.IsNullOrEmpty(fallback) && fallback.StartsWith("sha256=", StringComparison.OrdinalIgnoreCase))
            {
                signatureHeader = fallback;
            }
            else
            {
                return AuthenticateResult.NoResult(); // Allow other auth schemes (e.g., API Key)
            }
        }

        var apiKey = secretKeyResult.DecryptedApiKey;
        // The signature is checked against the exact bytes received, not a re-serialized body.
        var isValid = _hmacAuthHelper.VerifyBodySignature(apiKey, bodyBytes, signatureHeader, Logger);

        if (!isValid)
        {
            return AuthenticateResult.Fail("Invalid HMAC signature, check webhook configuration");
        }

        var claims = new ClaimsIdentity("HmacAuth");
        claims.AddClaim(new Claim(ClaimTypes.NameIdentifier, userId));
        claims.AddClaim(new Claim(ClaimTypes.Role, user?.Role.ToString() ?? "Invalid"));

        var claimsPrincipal = new ClaimsPrincipal(claims);
        return AuthenticateResult.Success(new AuthenticationTicket(claimsPrincipal, "HmacAuth"));
    }
}
