namespace Mddso.Common.Events.Scans.GetScan;

/// <summary>
/// Filter of GetScanEvent.
/// </summary>
[Serializable]
public sealed class GetScanEventFilter
{
    public IEnumerable<string>? ScanId { get; init; }
}
