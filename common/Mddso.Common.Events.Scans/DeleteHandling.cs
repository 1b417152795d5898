using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// How a scan is to be deleted.
/// </summary>
[Serializable]
public sealed class DeleteHandling
{
    public bool ForceDelete { get; init; }
    public ScanType ScanType { get; init; }
}
