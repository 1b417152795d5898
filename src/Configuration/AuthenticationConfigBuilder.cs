/*
 * Registers the API's authentication. A policy scheme inspects each request's headers and picks
 * JWT bearer, API key, HMAC or an invalid-request handler. JWT validation uses a signing key read
 * from the database once at startup, with retries and growing delays while that key is not yet
 * available. After a JWT passes signature and lifetime checks, its claims must match the stored
 * user. It must also carry an encrypted refresh token that exists in storage and has not expired,
 * and only then is the session extended.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Authentication;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Repositories;
using jalridex.mdss.database.common;
using System.Security.Claims;
using System.Text;

namespace Jalridex.Mddso.Api.Configuration;

public static class AuthenticationConfigBuilder
{
    public static void AddAuth(this IServiceCollection services)
    {
        // The key is read once here and captured by the JwtBearer options lambda, so a change to
        // the stored key takes effect only after a restart.
        string jwtSigningKey = RetrieveJwtSigningKey();

        // The policy scheme name must match the defaults in SetAuthOptions and the scheme used by
        // the HasAdministrativePrivileges policy. It forwards each request to one of the schemes
        // registered after it.
        services.AddAuthentication(SetAuthOptions)
            .AddPolicyScheme(
                "AuthenticationScheme",
                "AuthenticationScheme",
                SetAuthSchemeOptions)
            .AddJwtBearer(options => { ConfigureOptions(options, jwtSigningKey); })
            .AddApiKeyAuthentication(_ => { })
            .AddHmacAuthentication(_ => { })
            .AddInvalidAuthenticationSupport(_ => { });
    }

    /// <summary>
    /// Retrieves the JWT signing key from the database using SecretManager.
    /// </summary>
    /// <returns>The decrypted signing key as a string.</returns>

    private static string RetrieveJwtSigningKey()
    {
        // The service provider is not built yet at this point, so the cache, logger and database
        // contexts are created by hand and disposed when this method returns.
        using var cache = DistributedCacheBuilder.BuildOneForConfigurationTime();
        using var loggerFactory = new LoggerFactory();
        var logger = loggerFactory.CreateLogger<SecretManager>();
        var secretDbContextFactory = new SecretDbContextFactory();

        using CommonDbContext secretDbContext = secretDbContextFactory.CreateDbContext([]);
        // A missing or blank connection string fails startup at once instead of entering the retry
        // loop.
        string? dbConnectionString = Environment.GetEnvironmentVariable("POSTGRESQL_URL");

        if (string.IsNullOrWhiteSpace(dbConnectionString))
        {
            throw new InvalidOperationException("The 'POSTGRESQL_URL' environment variable is not set or is empty. Cannot configure authentication.");
        }

        var optionsBuilder = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<CrossTenantCommonDbContext>();
        optionsBuilder.UseNpgsql(dbConnectionString);

        using var crossTenantContext = new CrossTenantCommonDbContext(optionsBuilder.Options);
        var settingsRepository = new SettingsRepository(secretDbContext, crossTenantContext);
        // SecretManager gets the AES factory built over the settings repository plus the cache;
        // both contexts stay open until the key has been read.
        var secretManager = new SecretManager(logger, new ManagedAesFactory(settingsRepository), cache);

        return RetrieveSecretWithRetry(secretManager, logger);
    }

    /// <summary>
    /// Retrieves secret with retry logic and exponential backoff.
    /// This handles scenarios where the API starts before the cluster-installer job completes.
    ///
    /// The retry logic addresses the startup timing issue in Kubernetes deployments:
    /// - The "Secret" CRD triggers the cluster-installer job
    /// - The job generates the encryption key and stores it in the database
    /// - The API may start before this process completes
    /// - Retry logic allows the API to wait for the key to become available
    /// </summary>
    private static string RetrieveSecretWithRetry(
        SecretManager secretManager,
        ILogger logger,
        int maxRetries = 6,
        int initialDelaySeconds = 5,
        int backoffMultiplier = 2)
    {
        // AddAuth is synchronous, so the async loop runs on the thread pool and the caller blocks
        // on it. GetAwaiter().GetResult() rethrows the original exception rather than an
        // AggregateException.
        var task = Task.Run(async () =>
        {
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                // Only InvalidOperationException is retried, and only while attempt < maxRetries.
                // Any other exception, or a failure on the final attempt, leaves the task at once
                // and reaches the caller unchanged.
                try
                {
                    var secret = await secretManager.GetSecretAsync();
                    return secret; // Success
                }
                catch (InvalidOperationException ex) when (attempt < maxRetries)
                {
                    // With the defaults, the waits after attempts 1 to 5 are 5, 10, 20, 40 and 80
                    // seconds, about 155 seconds in total before the sixth and last attempt.
                    var delay = initialDelaySeconds * Math.Pow(backoffMultiplier, attempt - 1);
                    logger.LogWarning(ex,
                        "Encryption key not available in database (attempt {Attempt}/{MaxRetries}). Retrying in {Delay}s...",
                        attempt, maxRetries, delay);
                    await Task.Delay(TimeSpan.FromSeconds(delay));
                }
            }

            // Reached only when the loop makes no attempt, that is when maxRetries is below 1,
            // because the final attempt's exception is not caught by the filter.
            throw new InvalidOperationException(
                $"Failed to retrieve JWT signing key after {maxRetries} attempts. Ensure the encryption key exists in the database.");
        });

        return task.GetAwaiter().GetResult();
    }

    private static void ConfigureOptions(JwtBearerOptions options, string jwtSigningKey)
    {
        options.Events = new JwtBearerEvents
        {
            OnMessageReceived = context =>
            {
                // Requests under /api/v1/hubs may carry the token as an access_token query
                // parameter; elsewhere the parameter is ignored. SetAuthSchemeOptions repeats this
                // test so such requests are routed to this handler at all.
                var accessToken = context.Request.Query["access_token"];
                if (!string.IsNullOrEmpty(accessToken) &&
                    context.Request.Path.StartsWithSegments("/api/v1/hubs"))
                {
                    // Read the token out of the query string
                    context.Token = accessToken;
                }
                return Task.CompletedTask;
            },
            OnTokenValidated = OnTokenValidated,
            OnAuthenticationFailed = context =>
            {
                // The type is compared exactly, so a subclass of the expiry exception does not get
                // the header. Token-Expired lets the client tell an expired token apart from other
                // failures.
                if (context.Exception.GetType() == typeof(SecurityTokenExpiredException))
                {
                    context.Response.Headers.Append("Token-Expired", "true");
                }
                return Task.CompletedTask;
            }
        };
        options.RequireHttpsMetadata = false;
        // SaveToken keeps the raw token in the authentication properties so later code can read it
        // back.
        options.SaveToken = true;
        // The key string becomes bytes through ASCII, so any non-ASCII character turns into '?'
        // and signers must use the same bytes. Issuer and audience are not checked, only signature
        // and lifetime. A ClockSkew of zero rejects a token the moment its exp passes, instead of
        // the default five-minute tolerance.
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtSigningKey)),
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.Zero
        };
    }

    private static void SetAuthOptions(AuthenticationOptions options)
    {
        // Both defaults point at the policy scheme, so authenticate and challenge alike go through
        // its selector; a challenge on a request with an ApiKey header is answered by the API key
        // handler.
        options.DefaultAuthenticateScheme = "AuthenticationScheme";
        options.DefaultChallengeScheme = "AuthenticationScheme";
    }

    private static void SetAuthSchemeOptions(AuthenticationSchemeOptions options)
    {
        // Order decides when several credentials are present: ApiKey beats both HMAC headers,
        // which beat a Bearer header. A request sending ApiKey and Authorization: Bearer is
        // handled as API Key. Values are only tested for being non-empty here.
        options.ForwardDefaultSelector = context =>
        {
            var headers = context.Request.Headers;

            if (!string.IsNullOrEmpty(headers["ApiKey"].ToString()))
            {
                return "API Key";
            }
            else if (!string.IsNullOrEmpty(headers["X-Hub-Signature-256"]))
            {
                return "HmacAuth";
            }
            else if (!string.IsNullOrEmpty(headers["X-Hub-Signature"]))
            {
                return "HmacAuth";
            }

            var authorization = headers[HeaderNames.Authorization].ToString();
            // The prefix test is ordinal and case-sensitive. "bearer abc", or "Bearer" with no
            // trailing space, falls through to the query check and then to InvalidScheme.
            if (!string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                return JwtBearerDefaults.AuthenticationScheme;
            }

            var accessToken = context.Request.Query["access_token"];
            if (!string.IsNullOrEmpty(accessToken) &&
                context.Request.Path.StartsWithSegments("/api/v1/hubs"))
            {
                return JwtBearerDefaults.AuthenticationScheme;
            }

            // Anything without a recognised credential is forwarded to the scheme named
            // InvalidScheme.
            return "InvalidScheme";
        };
    }

    /// <summary>
    /// Runs after signature and lifetime have passed, and any context.Fail here leaves the request
    /// unauthenticated despite a valid token. Checks run in this order: the user exists, the claims
    /// match the user, the UserData claim is present, decrypts and is stored, then the refresh
    /// token's own expiry. Services come from RequestServices because this handler is static.
    /// </summary>
    private static async Task OnTokenValidated(TokenValidatedContext context)
    {
        var userRepository = context.HttpContext.RequestServices.GetRequiredService<IUserRepository>();

        if (context.Principal != null)
        {
            var userId = context.Principal.FindFirstValue(ClaimTypes.NameIdentifier);
            // A missing or blank NameIdentifier claim skips the lookup and fails as an unknown
            // user.
            var user = string.IsNullOrWhiteSpace(userId)
                ? null
                : await userRepository.GetById(userId);

            if (user == null)
            {
                context.Fail("Unable to find the user");
                return;
            }

            if (!IsUserValid(context.Principal, user))
            {
                context.Fail("UserDto is not valid");
                return;
            }

            // The UserData claim holds the refresh token, AES-encrypted and Base64-encoded. Its
            // decrypted string is what the token repository is queried with.
            var encryptedToken = context.Principal.FindFirstValue(ClaimTypes.UserData);
            var aesFactory = context.HttpContext.RequestServices.GetRequiredService<IManagedAesFactory>();
            var managedAes = aesFactory.CreateManagedAes();

            if (encryptedToken == null)
            {
                context.Fail("Encrypted token was null");
                return;
            }

            var decryptedToken = managedAes.DecryptUtf8FromBase64(encryptedToken);
            var tokenRepository = context.HttpContext.RequestServices.GetRequiredService<IAuthTokenRepository>();
            var cacheRepository = context.HttpContext.RequestServices.GetRequiredService<ICacheRepository>();

            var refreshToken = await tokenRepository.GetTokenByTokenString(decryptedToken);
            if (refreshToken == null)
            {
                context.Fail("Refresh token not found");
                return;
            }

            // Every request that passes all the checks above extends the session through
            // SessionExtender.
            await VerifyAndExtendRefreshToken(context, refreshToken, tokenRepository, cacheRepository);
        }
        else
        {
            context.Fail("UserDto is not valid");
        }
    }

    private static bool IsUserValid(ClaimsPrincipal claimsPrincipal, global::Mddso.Common.Data.Composites.UserComposite user)
    {
        var name = claimsPrincipal.FindFirstValue(ClaimTypes.Name);
        var givenname = claimsPrincipal.FindFirstValue(ClaimTypes.GivenName);
        var emailaddress = claimsPrincipal.FindFirstValue(ClaimTypes.Email);

        // string.Equals here is ordinal and case-sensitive, and two nulls compare equal, so a
        // token lacking a claim still matches a user whose stored value is null. GivenName is
        // compared with FullName.
        return string.Equals(user.UserName, name)
               && string.Equals(user.FullName, givenname)
               && string.Equals(user.Email, emailaddress);
    }

    private static async Task VerifyAndExtendRefreshToken(
        TokenValidatedContext context,
        AuthToken refreshToken,
        IAuthTokenRepository tokenRepository,
        ICacheRepository cacheRepository)
    {
        if (IsAuthTokenExpired(refreshToken))
        {
            context.Fail("Refresh token expired");
            return;
        }

        var sessionExtender = new SessionExtender(tokenRepository, cacheRepository);
        await sessionExtender.Extend(refreshToken);
    }

    private static bool IsAuthTokenExpired(AuthToken authToken)
    {
        const int deltaMinutesToExpiration = 1;
        // Gives one minute of grace. With Expires at 10:00:00, the token still passes at 10:00:59
        // by UtcNow and counts as expired from 10:01:00.
        return authToken.Expires.AddMinutes(deltaMinutesToExpiration) <= DateTime.UtcNow;
    }
}
