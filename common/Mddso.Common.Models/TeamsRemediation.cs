namespace Mddso.Common.Models;

/// <summary>
/// Posts the scan outcome to a Microsoft Teams connection (Teams.Id).
/// </summary>
public sealed class TeamsRemediation : Remediation
{
    public string TeamsId { get; set; } = string.Empty;
}
