/*
 * Holds constant title and summary texts for license endpoints: listing, removing, online and
 * offline activation, and reading the deployment id that offline activation uses.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForLicenses
    {
        public const string LicensesControllerTitle = "Manage Licenses";
        public const string GetLicensesSummary = "Get licenses";
        public const string DeleteLicensesSummary = "Remove licenses";
        public const string ActivateOnlineLicenseSummary = "Activate a license online";
        public const string ActivateOfflineLicenseSummary = "Activate a license offline";
        public const string GetCurrentDeploymentIdSummary = "Get current deployment Id for offline license activation";
    }
}
