namespace Mddso.Common.Data.Entities;

/// <summary>
/// The scanning engine's result for one file (table "file_scan_results"), keyed by the engine's
/// data id (files."ScanResultId"). Result is the engine's JSON as returned, kept verbatim.
/// </summary>
public class FileScanResult
{
    public string Id { get; set; } = string.Empty;

    public string FileId { get; set; } = string.Empty;

    public string ScanId { get; set; } = string.Empty;

    public string Result { get; set; } = "{}";

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
