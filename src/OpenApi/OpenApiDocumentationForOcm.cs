/*
 * Holds constant title and summary texts for the central management instance endpoints: get,
 * update and delete.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForOcm
    {
        public const string OcmControllerTitle = "Manage JALRIDEX Central Management (OCM)";
        public const string GetOcmSummary = "Get an OCM instance";
        public const string UpdateOcmSummary = "Update an OCM instance";
        public const string DeleteOcmSummary = "Delete an OCM instance";
    }
}
