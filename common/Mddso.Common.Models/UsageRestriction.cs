namespace Mddso.Common.Models;

/// <summary>
/// Kind of restriction a licence places on use.
/// </summary>
public enum UsageRestriction
{
    Permissions,
    Conditions,
    Limitations,
}
