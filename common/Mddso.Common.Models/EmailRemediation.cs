namespace Mddso.Common.Models;

/// <summary>
/// Mails the scan findings to the recipients.
/// </summary>
public sealed class EmailRemediation : Remediation
{
    public IEnumerable<string> EmailRecipients { get; set; } = [];
}
