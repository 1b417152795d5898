/*
 * Holds constant title and summary texts for scan pool endpoints: get one by ID, get many, list a
 * pool's rules, add, update and delete.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForScanPools
    {
        public const string ScanPoolsControllerTitle = "Manage Scan Pools";

        public const string GetSingleScanPoolSummary = "Get a scan pool by ID";

        public const string GetMultipleScanPoolSummary = "Get scan pools";

        public const string GetAllRulesForScanPoolSummary = "Get all rules from a scan pool";

        public const string AddScanPoolSummary = "Add a new scan pool";

        public const string UpdateScanPoolSummary = "Update an existing scan pool";

        public const string DeleteScanPoolSummary = "Delete a scan pool";
    }
}
