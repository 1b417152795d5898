namespace Mddso.Common.Models;

/// <summary>
/// Opens Jira issues for the scan outcome in one project of a Jira connection (Jira.Id).
/// </summary>
public sealed class JiraRemediation : Remediation
{
    public string JiraId { get; set; } = string.Empty;

    public string Project { get; set; } = string.Empty;

    public string ProjectId { get; set; } = string.Empty;
}
