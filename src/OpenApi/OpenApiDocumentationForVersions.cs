/*
 * Holds constant title and summary texts for the application version endpoint.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForVersions
    {
        public const string VersionsControllerTitle = "Manage Versions";

        public const string GetVersionSummary = "Get application version";
    }
}
