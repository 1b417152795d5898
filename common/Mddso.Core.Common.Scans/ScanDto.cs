using Mddso.Common.Data.Projections;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Core.Common.Scans;

/// <summary>
/// A scan as the workflow manager returns it (GetScanEvent): the "scans" row plus how far its
/// discovery phase got.
/// </summary>
public class ScanDto
{
    public string Id { get; set; } = string.Empty;

    public string? Name { get; set; }

    public ScanType ScanType { get; set; }

    public ScanningState ScanningState { get; set; }

    /// <summary>
    /// Unknown when the workflow manager does not report it.
    /// </summary>
    public DiscoveryState DiscoveryState { get; set; }

    public string? StorageId { get; set; }

    public string? WorkflowId { get; set; }

    public string? ScanScheduleId { get; set; }

    public string? ScanPartition { get; set; }

    public int Priority { get; set; }

    public bool RealTimeIsEnabled { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime? StopTime { get; set; }

    public List<string>? Errors { get; set; }

    /// <summary>
    /// The scan's extension properties; null when the scan was created without them.
    /// </summary>
    public AdditionalProperties? AdditionalProperties { get; set; }
}
