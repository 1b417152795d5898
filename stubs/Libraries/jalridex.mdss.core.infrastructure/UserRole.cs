// Stand-in for the maker's jalridex.mdss.core.infrastructure.UserRole (minimal version written by data1;
// the owner of this namespace may replace it).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Role of a user account.
/// </summary>
public enum UserRole
{
    NotAssigned = 0,
    Administrator = 1,
    User = 2,
    Inactive = 3
}
