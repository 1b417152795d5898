// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Models.Users;

/// <summary>
/// Which users a user listing returns.
/// </summary>
public enum UsersQueryType
{
    All = 0
}
