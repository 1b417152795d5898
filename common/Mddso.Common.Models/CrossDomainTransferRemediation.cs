namespace Mddso.Common.Models;

/// <summary>
/// Sends the scanned item to the high-side peer of a cross-domain setup. Has no settings.
/// </summary>
public sealed class CrossDomainTransferRemediation : Remediation
{
}
