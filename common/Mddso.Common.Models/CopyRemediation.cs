namespace Mddso.Common.Models;

/// <summary>
/// Copies the scanned item from each source repository to its destination repository.
/// </summary>
public sealed class CopyRemediation : Remediation
{
    public List<ServiceConnection> ServiceConnections { get; set; } = [];
}
