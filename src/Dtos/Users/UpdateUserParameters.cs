/*
 * Carries a request to update one user, identified by the required UserId, as a serializable
 * record.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Users;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record UpdateUserParameters
{
    public required string UserId { get; init; }

    /// <summary>
    /// Role and every member below are nullable, so a request can leave any of them unset.
    /// </summary>
    public UserRole? Role { get; init; }

    public string? UserName { get; set; }
    public string? FullName { get; init; }
    public string? Email { get; init; }

    public string? CurrentPassword { get; init; }
    public string? NewPassword { get; init; }

    public bool? ShowTutorial { get; init; }
}
