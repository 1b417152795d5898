using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Extensions;

/// <summary>
/// Identity of the caller of a controller action, as carried on commands and bus messages.
/// </summary>
public static class ControllerBaseExtensions
{
    /// <summary>
    /// The authenticated caller: id from the NameIdentifier claim, name from the Name claim (API-key
    /// and webhook callers carry no name, so it is then empty). Both are empty for an anonymous
    /// caller.
    /// </summary>
    public static UserInfo GetUserInfo(this ControllerBase controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        var principal = controller.User;
        return new UserInfo
        {
            UserId = principal?.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty,
            UserName = principal?.FindFirstValue(ClaimTypes.Name) ?? principal?.Identity?.Name ?? string.Empty
        };
    }
}
