/*
 * Authenticates requests that carry an "ApiKey" header. The key is encrypted and looked up over an
 * event-bus RPC for the current tenant, then its owning user is loaded and that user's license is
 * queried. A claims principal is built from the user's role, the key's scope and the license
 * expiration. Only keys of type User are accepted. Every failure path logs and returns NoResult
 * rather than Fail, so this scheme leaves the request unauthenticated instead of rejecting it. The
 * constructor sets all dependencies once.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mddso.Common.Data.Composites;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Configuration.Settings;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;
using Jalridex.Mddso.Api.Factories.Interfaces.Licensing;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;
using Jalridex.Mddso.Api.Services.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using ApiKeyQueryType = Mddso.Common.Events.ApiKey.ApiKeyQueryType;

namespace Jalridex.Mddso.Api.Authentication.Handlers;

internal sealed class ApiKeyAuthenticationHandler : AuthenticationHandler<ApiKeyAuthenticationOptions>
{
    private ILogger<ApiKeyAuthenticationHandler> _logger;
    private IManagedAesFactory _managedAesFactory;
    private IUserQueryFactory _userQueryFactory;
    private IEventBusService _eventBusService;
    private ILicensingCommandFactory _licensingCommandFactory;
    private IEventBusTenantProvider _tenantProvider;

    public ApiKeyAuthenticationHandler(
        IOptionsMonitor<ApiKeyAuthenticationOptions> options,
        ILoggerFactory loggerFactory,
        ILogger<ApiKeyAuthenticationHandler> logger,
        UrlEncoder encoder,
        IManagedAesFactory managedAesFactory,
        IUserQueryFactory userQueryFactory,
        IEventBusService eventBusService,
        ILicensingCommandFactory licensingCommandFactory,
        IEventBusTenantProvider tenantProvider)
        : base(options, loggerFactory, encoder)
    {
        _logger = logger;
        _managedAesFactory = managedAesFactory;
        _userQueryFactory = userQueryFactory;
        _eventBusService = eventBusService;
        _licensingCommandFactory = licensingCommandFactory;
        _tenantProvider = tenantProvider;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // A header that is absent, or whose first value is null or empty, counts as no key; the
        // logged list is empty when the header is absent.
        if (!Request.Headers.TryGetValue("ApiKey", out var apiKeyHeaderValues)
            || String.IsNullOrEmpty(apiKeyHeaderValues.FirstOrDefault()))
        {
            _logger.LogError(
                "No matching apikey found. Values in header '{HeaderName}': [{HeaderValues}]",
                "ApiKey",
                String.Join(", ", apiKeyHeaderValues.ToArray()));

            return AuthenticateResult.NoResult();
        }

        // Extra header values are only warned about; authentication goes on with the first value.
        if (apiKeyHeaderValues.Count > 1)
        {
            _logger.LogWarning("The API key header cannot be more than one!");
        }

        var apiKeyHeaderValue = apiKeyHeaderValues.FirstOrDefault();
        // The header value is never sent in plain form: it is AES-encrypted to base64 and looked
        // up by value, scoped to the tenant from the provider.
        var aes = _managedAesFactory.CreateManagedAes();
        var getApiKeyEvent = new GetApiKeyRpcEvent
        {
            TenantId = _tenantProvider.TenantId,
            QueryType = ApiKeyQueryType.Value,
            Value = aes.EncryptUtf8ToBase64(apiKeyHeaderValue!),
        };

        // The request waits for the RPC reply; anything other than an Ok result carrying a key
        // ends authentication here.
        var rpcResponse = await _eventBusService.PublishRpc<GetApiKeyRpcEvent, GetApiKeyRpcResponse>(getApiKeyEvent);
        if (rpcResponse.Result != RpcResponse.ResultType.Ok || rpcResponse.ApiKey is null)
        {
            _logger.LogError("Failed to retrieve API key");
            return AuthenticateResult.NoResult();
        }

        var existingApiKey = rpcResponse.ApiKey;
        // Keys of any type other than User are refused, so only user-owned keys yield a principal.
        if (existingApiKey is null || existingApiKey.Type != ApiKeyType.User)
        {
            Logger.LogError("Provided can not be validated !");
            return AuthenticateResult.NoResult();
        }

        try
        {
            // The role comes from the stored user record, not from the key, so a role change
            // applies to existing keys.
            var user = await _userQueryFactory.CreateGetUserQuery().GetUserById(existingApiKey.UserId);
            if (user == null)
            {
                _logger.LogError("User ID: {UserID} invalid ! Can't find valid user !", existingApiKey.UserId);
                return AuthenticateResult.NoResult();
            }

            var userRole = user.Role.ToString();
            var licenseCommand = _licensingCommandFactory.GetLicenseCommand();
            var licenseCommandResult = await licenseCommand.Execute(new UserInfo { UserId = user.Id, UserName = user.UserName });
            // The expiration is taken as Unix milliseconds; a result with no license falls back to
            // 0.
            var licenseExpiration = licenseCommandResult.License?.Expiration ?? 0;
            var date = DateTimeHelper.FromUnixTimeMilliseconds(licenseExpiration);

            // The scope comes from the key itself, while the identity and role come from the
            // owning user.
            var claims = new List<Claim>
            {
                new(ClaimTypes.NameIdentifier, existingApiKey.UserId!),
                new(ClaimTypes.Role, userRole),
                new("scope", existingApiKey.Scope.ToString()),
                new("AuthProvider", "99"),
                new("https://schemas.yourcompany.com/claims/licenseexpiration", date.ToString(System.Globalization.CultureInfo.InvariantCulture))
            };

            // A non-empty authentication type makes the identity report IsAuthenticated as true.
            var claimsIdentity = new ClaimsIdentity(claims, "API Key");
            var claimsIdentities = new List<ClaimsIdentity> { claimsIdentity };
            var principal = new ClaimsPrincipal(claimsIdentities);
            var ticket = new AuthenticationTicket(principal, "API Key");

            _logger.LogInformation("ApiKey auth successful !");

            return AuthenticateResult.Success(ticket);
        }
        catch (Exception e)
        {
            // Exceptions from the user lookup or the license command are logged and turned into
            // NoResult, not thrown out of the handler.
            _logger.LogError(e, "An error has occurred during ApiKey authentication process: ");
            return AuthenticateResult.NoResult();
        }
    }
}
