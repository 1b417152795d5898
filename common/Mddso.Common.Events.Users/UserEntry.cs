using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Users;

/// <summary>
/// A user as listed by user management.
/// </summary>
[Serializable]
public sealed class UserEntry
{
    public string Id { get; init; }
    public string UserName { get; init; }
    public string? FullName { get; init; }
    public string? Email { get; init; }
    public UserRole? Role { get; init; }
}
