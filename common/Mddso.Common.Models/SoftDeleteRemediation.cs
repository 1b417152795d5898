namespace Mddso.Common.Models;

/// <summary>
/// Moves the item to the deleted-records location of the source, committing with this message.
/// </summary>
public sealed class SoftDeleteRemediation : Remediation
{
    public string CommitMessage { get; set; } = string.Empty;
}
