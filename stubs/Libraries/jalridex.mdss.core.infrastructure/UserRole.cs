// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Role of a user.
/// </summary>
public enum UserRole
{
    NotAssigned = 0,
    Admin = 1,
    User = 2,
    ReadOnly = 3,
    Inactive = 4
}
