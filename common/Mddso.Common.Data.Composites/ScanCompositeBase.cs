using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Core.Common.Scans;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Composites;

/// <summary>
/// The scan as the application works with it, built from a "scans" row, and its conversions.
/// </summary>
public static class ScanCompositeBase
{
    /// <summary>
    /// A scan with its extension properties.
    /// </summary>
    public class ScanComposite
    {
        public string Id { get; set; } = string.Empty;

        public string? Name { get; set; }

        public ScanType ScanType { get; set; }

        public ScanningState ScanningState { get; set; }

        /// <summary>
        /// Known only for scans read from the workflow manager (ScanDto); the "scans" table does
        /// not store it, so a composite built from a row says Unknown.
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

        public AdditionalProperties? ScanExtProps { get; set; }
    }

    /// <summary>
    /// A scan with its statistics (an all-zero object when it has none) and, for direct-file scans, how many
    /// top-level files it holds and the name of the file when there is only one.
    /// </summary>
    public class ScanCompositeWithStatistics : ScanComposite
    {
        public ScanStatistics Statistics { get; set; } = ScanStatistics.Default;

        public int? DirectFileCount { get; set; }

        public string? DirectFileSingleName { get; set; }
    }

    /// <summary>
    /// Copies a "scans" row into a composite; null gives null.
    /// </summary>
    [return: NotNullIfNotNull(nameof(projection))]
    public static ScanComposite? ConvertScanProjectionToScanComposite(ScanCompositeProjectionSql? projection)
    {
        if (projection == null)
            return null;

        var composite = new ScanComposite();
        Fill(composite, projection);
        return composite;
    }

    /// <summary>
    /// Copies a "scans" row and its statistics into a composite with statistics.
    /// </summary>
    public static ScanCompositeWithStatistics ConvertScanProjectionToScanCompositeWithStatistics(
        ScanCompositeProjectionSql projection,
        int? directFileCount = null,
        string? directFileSingleName = null)
    {
        var composite = new ScanCompositeWithStatistics
        {
            Statistics = projection.ScanStatistics ?? new ScanStatistics { Id = projection.Id },
            DirectFileCount = directFileCount,
            DirectFileSingleName = directFileSingleName
        };
        Fill(composite, projection);
        return composite;
    }

    /// <summary>
    /// Copies a scan returned by the workflow manager into a composite.
    /// </summary>
    public static ScanComposite ConvertScanDtoToScanComposite(ScanDto scan) => new()
    {
        Id = scan.Id,
        Name = scan.Name,
        ScanType = scan.ScanType,
        ScanningState = scan.ScanningState,
        DiscoveryState = scan.DiscoveryState,
        StorageId = scan.StorageId,
        WorkflowId = scan.WorkflowId ?? scan.AdditionalProperties?.WorkflowId,
        ScanScheduleId = scan.ScanScheduleId,
        ScanPartition = scan.ScanPartition,
        Priority = scan.Priority,
        RealTimeIsEnabled = scan.RealTimeIsEnabled,
        StartTime = scan.StartTime,
        StopTime = scan.StopTime,
        Errors = scan.Errors,
        ScanExtProps = scan.AdditionalProperties
    };

    private static void Fill(ScanComposite composite, ScanCompositeProjectionSql projection)
    {
        composite.Id = projection.Id;
        composite.Name = projection.Name;
        composite.ScanType = projection.ScanType;
        composite.ScanningState = projection.ScanningState;
        composite.StorageId = projection.StorageId;
        composite.WorkflowId = projection.WorkflowId ?? projection.AdditionalProperties?.WorkflowId;
        composite.ScanScheduleId = projection.ScanScheduleId;
        composite.ScanPartition = projection.ScanPartition;
        composite.Priority = projection.Priority;
        composite.RealTimeIsEnabled = projection.RealTimeIsEnabled;
        composite.StartTime = projection.StartTime;
        composite.StopTime = projection.StopTime;
        composite.Errors = projection.Errors;
        composite.ScanExtProps = projection.AdditionalProperties;
    }
}
