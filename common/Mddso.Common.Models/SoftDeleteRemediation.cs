namespace Mddso.Common.Models;

/// <summary>
/// Moves offending source files to a deleted-records location, committing with this message.
/// </summary>
public sealed class SoftDeleteRemediation : Remediation
{
    public string CommitMessage { get; set; } = string.Empty;
}
