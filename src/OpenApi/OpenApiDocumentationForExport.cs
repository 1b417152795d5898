namespace Jalridex.Mddso.Api.OpenApi
{
    /// <summary>
    /// OpenApi documentation for Export Api
    /// </summary>
    public static class OpenApiDocumentationForExport
    {
        public const string ExportControllerTitle = "Manage Export";

        public const string ExportCycloneDxReportSummary = "Export a CycloneDX report for repository";
        public const string ExportCycloneDxScanReportSummary = "Export a CycloneDX report for a specific scan";
        public const string ExportCycloneDxFileReportSummary = "Export a CycloneDX report for a specific file scan";

        public const string ExportAllScansPdfReportSummary = "Export a PDF report for all scans";
        public const string ExportOverviewPdfReportSummary = "Export a PDF overview report for repository";
        public const string ExportSbomPdfReportSummary = "Export a PDF SBOM report for repository";

        public const string ExportSpdxScanReportSummary = "Export an SPDX report for a specific scan";
        public const string ExportSpdxFileReportSummary = "Export an SPDX report for a specific file scan";

        public const string ExportSbomPdfForFileSummary = "Export a PDF SBOM report for a specific batch of files";

        public const string ExportCsvReportSummary = "Export a CSV report for repository";

        public const string ExportCsvReportForFileSummaray = "Export a CSV report for a specific batch of files";

        /// <summary>
        /// These two texts cover CVEs and packages drawn from the latest scans overall rather than
        /// from one repository.
        /// </summary>
        public const string ExportAllCvesCsvSummary = "Export a CSV report of all CVEs from latest scans";

        public const string ExportAllPackagesCsvSummary = "Export a CSV report of all packages from latest scans";
    }
}
