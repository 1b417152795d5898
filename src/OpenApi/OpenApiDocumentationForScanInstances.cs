/*
 * Holds constant title and summary texts for scan instance endpoints: add, delete, get by ID and
 * update.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForScanInstances
    {
        public const string ScanInstancesControllerTitle = "Manage Scan Instances";

        public const string AddScanInstanceSummary = "Add a new scan instance";

        public const string DeleteScanInstanceSummary = "Delete a scan instance";

        public const string GetSingleScanInstanceSummary = "Get a scan instance by ID";

        public const string UpdateScanInstanceSummary = "Update a scan instance";
    }
}
