/*
 * Authorization requirement and handler that pass only when the user has a license-expiration
 * claim that parses, with invariant culture, to a time no earlier than now.
 */
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using System.Security.Claims;
using System;

namespace Jalridex.Mddso.Api.Authentication.Handlers;

public sealed class LicenseRequirement : IAuthorizationRequirement
{
}
public sealed class LicenseAuthorizationHandler : AuthorizationHandler<LicenseRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, LicenseRequirement requirement)
    {
        var claim = context.User.FindFirst("https://schemas.yourcompany.com/claims/licenseexpiration");
        // A missing or unparsable claim fails; the parsed time is compared directly with UtcNow,
        // so it is treated as UTC.
        if (claim != null && DateTime.TryParse(claim.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var expirationDate) && DateTime.UtcNow <= expirationDate)
        {
            context.Succeed(requirement);
        }
        else
        {
            context.Fail();
        }

        return Task.CompletedTask;
    }
}
