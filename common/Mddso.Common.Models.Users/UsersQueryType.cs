namespace Mddso.Common.Models.Users;

/// <summary>
/// Which users a user query returns; the default (All) returns every user.
/// </summary>
public enum UsersQueryType
{
    All,
    Active,
    Inactive,
}
