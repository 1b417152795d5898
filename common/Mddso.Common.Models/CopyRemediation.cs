namespace Mddso.Common.Models;

/// <summary>
/// Copies content between repositories of services, one entry per source/destination pair.
/// </summary>
public sealed class CopyRemediation : Remediation
{
    public List<ServiceConnection> ServiceConnections { get; set; } = [];
}
