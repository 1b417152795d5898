/*
 * Authorization requirement and handler that pass only for users in the "Administrator" role and
 * otherwise mark the whole authorization attempt as failed.
 */
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;


namespace Jalridex.Mddso.Api.Authentication.Handlers
{
    public sealed class AdministratorRoleRequirement : IAuthorizationRequirement
    {
    }
    public sealed class AdministratorRoleAuthorizationHandler : AuthorizationHandler<AdministratorRoleRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, AdministratorRoleRequirement requirement)
        {
            if (context.User.IsInRole("Administrator"))
            {
                context.Succeed(requirement);
            }
            else
            {
                // Fail() makes the policy fail even if another handler succeeds for this
                // requirement.
                context.Fail();
            }
            return Task.CompletedTask;
        }
    }
}
