namespace Mddso.Common.Data.Composites;

/// <summary>
/// Holds the scan-schedule composite parts; callers name them as ScanScheduleCompositeBase.X.
/// </summary>
public static class ScanScheduleCompositeBase
{
    /// <summary>
    /// Extension properties of a scan schedule, stored as a JSON string in ScanSchedule.AdditionalProperties.
    /// </summary>
    public class ScanScheduleExtProps
    {
        public string? ProtocolType { get; set; }

        public string? RepositoryId { get; set; }

        public string? RepositoryName { get; set; }

        public string? RepositoryReference { get; set; }

        public string? ServiceName { get; set; }

        public string? Connection { get; set; }

        public string? Organization { get; set; }

        public string? PackageType { get; set; }

        public string? WorkflowId { get; set; }

        public string? WorkflowName { get; set; }

        public string? RepositoryRevision { get; set; }

        public string? RepositoryType { get; set; }

        public string? RepositoryUrl { get; set; }

        public string? ScanTargetPath { get; set; }

        public string? TriggeredBy { get; set; }

        public string? VendorType { get; set; }

        public string? Metadata { get; set; }

        /// <summary>
        /// How the schedule repeats; the workflow manager works out each next run from it.
        /// </summary>
        public Mddso.Common.Models.RecurrencePatternNullable? RecurrencePattern { get; set; }
    }
}
