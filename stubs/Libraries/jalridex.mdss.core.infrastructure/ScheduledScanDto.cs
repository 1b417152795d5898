// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A scan schedule as the workflow manager keeps it. AdditionalProperties is JSON text with the
/// workflow, service and repository the schedule scans.
/// </summary>
[Serializable]
public class ScheduledScanDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string StorageId { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public int Priority { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime NextScanTime { get; set; }
    public DateTime? LastScanTime { get; set; }
    public string? AdditionalProperties { get; set; }
}
