using System.Security.Claims;
using Mddso.Common.Logging.Models;
using Microsoft.AspNetCore.Mvc;

namespace Mddso.Common.Logging;

/// <summary>
/// Builds the audit user from the caller's claims.
/// </summary>
public static class AuditUserExtensions
{
    /// <summary>
    /// Id from the NameIdentifier claim, name from the Name claim (null when anonymous).
    /// </summary>
    public static AuditUser GetAuditUser(this ControllerBase controller)
    {
        var principal = controller.User;
        return new AuditUser
        {
            UserId = principal?.FindFirstValue(ClaimTypes.NameIdentifier),
            UserName = principal?.FindFirstValue(ClaimTypes.Name) ?? principal?.Identity?.Name
        };
    }
}
