/*
 * Holds one stored file kept under periodic re-scan: its content hash and storage reference, the
 * workflow to scan with, an optional group, and the schedule fields the background sweep reads and
 * advances.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public class MonitoredFile
{
    public string Id { get; set; } = string.Empty;
    public string? ObjectIdentityId { get; set; }
    public string OriginalFileName { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public string StorageRef { get; set; } = string.Empty;
    public string WorkflowId { get; set; } = string.Empty;
    public string? GroupId { get; set; }
    public string? GroupName { get; set; }
    public bool Enabled { get; set; }
    public DateTime? LastRunAt { get; set; }
    public DateTime? NextRunAt { get; set; }
    /// <summary>
    /// Minutes added to the run time to get NextRunAt after each successful scan, so 1440
    /// reschedules a file one day later.
    /// </summary>
    public int RescanIntervalMinutes { get; set; } = 1440;
    public string? OwnerId { get; set; }
    public string? TenantId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime LastUpdated { get; set; }
}
