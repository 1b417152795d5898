/*
 * Holds constant title, summary and description texts for scan endpoints, from starting, uploading
 * and stopping scans through results, latest and per-repository enumeration, schedules, files and
 * archive contents, to bulk deletion, time-frame cleanup and CVE trend details.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForScans
    {
        public const string ScansControllerTitle = "Manage Scans";

        public const string StartNewScanSummary = "Add or start a scan";

        public const string StartNewDirectScanSummary = "Upload and scan a file immediately";

        /// <summary>
        /// The only description in this class; it promises that jobName is optional and a name is
        /// generated when it is omitted, so the handler must keep that behaviour for the docs to
        /// hold.
        /// </summary>
        public const string StartNewDirectScanDescription =
            "Uploads and scans files immediately. Optional 'jobName' labels the scan; if omitted, a name is generated automatically.";

        public const string StopScanSummary = "Stop a scan";

        public const string GetScanResultsByIdSummary = "Get scan results by scan ID";

        public const string GetScanResultsOverviewByIdSummary = "Get scan overview by scan ID";

        public const string EnumerateScanResultsSummary = "Enumerate scan results";

        public const string EnumerateAllLatestScansSummary = "Enumerate all latest scan results";

        public const string EnumerateAllLatestScansByServiceIdSummary =
            "Enumerate all latest scan results by service ID";

        public const string EnumerateAllScanResultsByRepoIdSummary =
            "Enumerate all scan results by repository ID";

        public const string GetDetailedScanResultSummary = "Get detailed scan result";

        public const string EnumerateAllScanSchedulesSummary = "Enumerate all scan schedules";

        /// <summary>
        /// DeleteScans and CleanupScansByTimeFrame hold summary texts even though their names lack
        /// the Summary suffix.
        /// </summary>
        public const string DeleteScans = "Delete multiple scans by their scan IDs";

        public const string CleanupScansByTimeFrame =
            "Clean up historical scan results older than the specified time frame";

        public const string EnumerateFilesByScanIdSummary = "Enumerate files by scan ID";

        /// <summary>
        /// Differs in scope from the next text: one file's core result here, versus the core
        /// results of files inside an archive, both keyed by scan result ID.
        /// </summary>
        public const string GetStoredFileScanResultSummary =
            "Get the core result of a file by its scan result ID";

        public const string GetFilesInArchiveSummary =
            "Get the core results of files in an archive by their scan result ID";

        /// <summary>
        /// Details are per CVE and per trend period, split into new and fixed.
        /// </summary>
        public const string GetVulnerabilityTrendDetailsSummary = "Get per-CVE new/fixed details for each trend period";
    }
}
