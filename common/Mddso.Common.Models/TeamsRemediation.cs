namespace Mddso.Common.Models;

/// <summary>
/// Posts the scan findings to the Teams integration with this id.
/// </summary>
public sealed class TeamsRemediation : Remediation
{
    public string TeamsId { get; set; } = string.Empty;
}
