namespace Mddso.Common.Models;

/// <summary>
/// Mails the scan outcome to a list of recipients.
/// </summary>
public sealed class EmailRemediation : Remediation
{
    public IEnumerable<string> EmailRecipients { get; set; } = [];
}
