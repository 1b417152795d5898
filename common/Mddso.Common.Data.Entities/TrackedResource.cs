namespace Mddso.Common.Data.Entities;

/// <summary>
/// A file or folder left on disk for a scan, removed once the scan is over (table
/// <c>tracked_resources</c>).
/// </summary>
public class TrackedResource
{
    public long Id { get; set; }

    public string ScanId { get; set; } = string.Empty;

    /// <summary>
    /// Absolute path of the file or folder.
    /// </summary>
    public string Path { get; set; } = string.Empty;

    public TrackedResourceKind Kind { get; set; }

    public DateTime TrackedAt { get; set; } = DateTime.UtcNow;
}
