namespace Mddso.Common.Models;

/// <summary>
/// Transfers clean content to the other network domain.
/// </summary>
public sealed class CrossDomainTransferRemediation : Remediation
{
}
