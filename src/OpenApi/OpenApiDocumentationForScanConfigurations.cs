/*
 * Holds constant title and summary texts for scan configuration endpoints: add, list all, get by
 * ID, list by scan pool ID, update and delete.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForScanConfigurations
    {
        public const string ScanConfigurationsControllerTitle = "Manage Scan Configurations";
        public const string AddScanConfigurationSummary = "Add a scan configuration";
        public const string GetAllScanConfigurationsSummary = "Get all scan configurations";
        public const string GetScanConfigurationByIdSummary = "Get a scan configuration by ID";
        public const string GetAllScanConfigurationsByScanPoolIsSummary =
            "Get all scan configurations by scan pool ID";
        public const string UpdateScanConfigurationSummary = "Update a scan configuration";
        public const string DeleteScanConfigurationSummary = "Delete a scan configuration";
    }
}
