/*
 * Holds constant title and summary texts for external logger endpoints, one summary each for
 * listing, adding, updating and deleting a logger.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForExternalLogger
    {
        public const string ExternalLoggerControllerTitle = "Manage External Loggers";
        public const string GetExternalLoggersSummary = "Get all external loggers";

        public const string AddExternalLoggerSummary = "Add an external logger";

        public const string UpdateExternalLoggerSummary = "Update an external logger";

        public const string DeleteExternalLoggerSummary = "Delete an external logger";
    }
}
