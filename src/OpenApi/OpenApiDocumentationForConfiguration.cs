/*
 * Holds constant title and summary texts for the application configuration endpoint's API
 * documentation.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForConfiguration
    {
        public const string ConfigurationControllerTitle = "Manage Configuration";

        public const string GetConfigurationSummary = "Get application configuration";
    }
}
