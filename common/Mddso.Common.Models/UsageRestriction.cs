namespace Mddso.Common.Models;

/// <summary>
/// What a licence permits, requires (conditions) and forbids (limitations).
/// </summary>
public class UsageRestriction
{
    public List<string>? Permissions { get; set; }

    public List<string>? Conditions { get; set; }

    public List<string>? Limitations { get; set; }
}
