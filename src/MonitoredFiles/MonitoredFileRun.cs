/*
 * Records one scan started for one monitored file; NewCveIds holds a JSON string written later
 * through the repository.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public class MonitoredFileRun
{
    public string Id { get; set; } = string.Empty;
    public string MonitoredFileId { get; set; } = string.Empty;
    public string ScanId { get; set; } = string.Empty;
    public string? CoreScanResultId { get; set; }
    public string? NewCveIds { get; set; }
    public DateTime RunAt { get; set; }
}
