namespace Mddso.Common.Events.Scans;

/// <summary>
/// One scan to delete.
/// </summary>
[Serializable]
public sealed class ScanDeleteInformation
{
    public string ScanId { get; init; }
    public DeleteHandling DeleteHandling { get; init; }
}
