// Stand-in for the maker's database library (jalridex.mdss.database.common): one file found by a scan, stored in
// the "files" table (mapped by Mddso.Common.Data.Configurations.FileConfiguration). Column names are the property
// names, quoted, as the gateway's raw SQL (StuckFileRecoveryRepository) expects.
namespace jalridex.mdss.database.common;

/// <summary>
/// A file of a scan: where it is, what it is, and where it stands in processing.
/// </summary>
public class File
{
    public string Id { get; set; } = string.Empty;

    public string ScanId { get; set; } = string.Empty;

    /// <summary>
    /// The archive this file was extracted from, null for a top-level file.
    /// </summary>
    public string? ParentId { get; set; }

    public string? Name { get; set; }

    public string? Path { get; set; }

    public string? Hash { get; set; }

    public long? Size { get; set; }

    public bool? IsArchive { get; set; }

    public FileProcessingState ProcessingState { get; set; }

    /// <summary>
    /// The id of the scan result the engine returned for this file (its data id), null until scanned.
    /// </summary>
    public string? ScanResultId { get; set; }

    /// <summary>
    /// The address of the scanning engine instance that produced the result.
    /// </summary>
    public string? MetaDefenderCoreUrl { get; set; }

    public DateTime? StartTime { get; set; }

    /// <summary>
    /// When the latest scan of this file completed; DateTime.MinValue (stored as '-infinity') until then.
    /// Remediation actions are tied to one completion through this value.
    /// </summary>
    public DateTime ScanCompletedTime { get; set; } = DateTime.MinValue;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
