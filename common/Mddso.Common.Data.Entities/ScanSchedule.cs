namespace Mddso.Common.Data.Entities;

/// <summary>
/// A scheduled scan (table "scan_schedules"). AdditionalProperties is the JSON text of
/// Composites.ScanScheduleCompositeBase.ScanScheduleExtProps (workflow, repository, service...).
/// </summary>
public class ScanSchedule
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string? StorageId { get; set; }

    public string? UserId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? NextScanTime { get; set; }

    public DateTime? LastScanTime { get; set; }

    public string? AdditionalProperties { get; set; }
}
