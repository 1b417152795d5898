using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Users;

/// <summary>
/// Dto used to send user information.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed class UserDto
{
    /// <summary>
    /// Id of the user.
    /// </summary>
    public string UserId { get; init; }

    /// <summary>
    /// Username of the user.
    /// </summary>
    public string Username { get; init; }

    /// <summary>
    /// Fullname of the user.
    /// </summary>
    public string FullName { get; init; }

    /// <summary>
    /// Email of the user.
    /// </summary>
    public string Email { get; init; }

    /// <summary>
    /// Role of the user.
    /// </summary>
    public UserRole? Role { get; init; }
    
    /// <summary>
    /// ShowTutorial
    /// </summary>
    public bool? ShowTutorial { get; init; }
}
