using System.ComponentModel.DataAnnotations.Schema;
using Mddso.Common.Data.Entities;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Projections;

/// <summary>
/// A row of the "scans" table. Column names are the property names, quoted, as the gateway's raw SQL
/// expects (for example "ScanningState", "RealTimeIsEnabled", "StartTime").
/// </summary>
public class ScanCompositeProjectionSql
{
    public string Id { get; set; } = string.Empty;

    public string? Name { get; set; }

    public ScanType ScanType { get; set; }

    public ScanningState ScanningState { get; set; }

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
    /// Stored as JSON; null when the scan was created without extension properties.
    /// </summary>
    public AdditionalProperties? AdditionalProperties { get; set; }

    /// <summary>
    /// The statistics row sharing this scan's id, if any.
    /// </summary>
    public ScanStatistics? ScanStatistics { get; set; }

    [NotMapped]
    public string? ServiceName => AdditionalProperties?.ServiceName;

    [NotMapped]
    public string? RepositoryId => AdditionalProperties?.RepositoryId;

    [NotMapped]
    public string? RepositoryName => AdditionalProperties?.RepositoryName;

    [NotMapped]
    public string? RepositoryReference => AdditionalProperties?.RepositoryReference;
}
