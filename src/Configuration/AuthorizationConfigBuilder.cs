/*
 * Registers the authorization handlers and the named policies. Two policies restrict a request to
 * one authentication scheme, one requires a user authenticated through the policy scheme, and one
 * adds a LicenseRequirement.
 */
using Microsoft.AspNetCore.Authorization;
using Jalridex.Mddso.Api.Authentication.Handlers;

namespace Jalridex.Mddso.Api.Configuration;

public static class AuthorizationConfigBuilder
{
    public static IServiceCollection AddAuthz(this IServiceCollection services)
    {
        // Register authorization handlers
        services.AddSingleton<IAuthorizationHandler, AdministratorRoleAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, LicenseAuthorizationHandler>();

        return services.AddAuthorization(options =>
        {
            // Naming the scheme makes the policy authenticate with that handler directly rather
            // than the default policy scheme, so a Bearer token alone does not satisfy ApiKeyOnly.
            options.AddPolicy("ApiKeyOnly", p =>
                p.AddAuthenticationSchemes("API Key").RequireAuthenticatedUser());

            options.AddPolicy("HmacOnly", p =>
                p.AddAuthenticationSchemes("HmacAuth").RequireAuthenticatedUser());

            // now below policy is redundant, because a single scheme is used for user authentication - AuthenticationScheme
            options.AddPolicy("HasAdministrativePrivileges", policy =>
            {
                policy.AddAuthenticationSchemes("AuthenticationScheme")
                    .RequireAuthenticatedUser();
            });

            // License enforcement policy - requires valid license
            options.AddPolicy("HasActiveLicense", policy =>
            {
                // No scheme or authenticated-user rule is set here, so the requirement is
                // evaluated against the default scheme's result.
                policy.Requirements.Add(new LicenseRequirement());
            });
        });
    }
}
