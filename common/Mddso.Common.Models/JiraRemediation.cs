namespace Mddso.Common.Models;

/// <summary>
/// Opens an issue in a project of the Jira integration with this id.
/// </summary>
public sealed class JiraRemediation : Remediation
{
    public string JiraId { get; set; } = string.Empty;

    public string Project { get; set; } = string.Empty;

    public string ProjectId { get; set; } = string.Empty;
}
