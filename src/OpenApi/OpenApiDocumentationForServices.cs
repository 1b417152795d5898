/*
 * Holds constant title and summary texts for service endpoints, where a service is a connection as
 * the title states. Covers create, read, update and delete by service ID, references by service
 * and repository, resources, adding references, and one service's top-risky repositories.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForServices
    {
        public const string ServicesControllerTitle = "Manage Services (Connections)";
        public const string GetServicesSummary = "Get all services";

        public const string AddServiceSummary = "Add a service";

        public const string GetServiceByIdSummary = "Get a service by ID";

        public const string UpdateServiceByIdSummary = "Update a service by ID";

        public const string DeleteServiceByIdSummary = "Delete a service by ID";

        public const string GetReferencesByServiceIdAndRepoIdSummary =
            "Get service references by service ID and repository ID";

        public const string GetServiceReferencesByIdSummary = "Get service references by service ID";

        public const string GetServiceResourcesSummary = "Get service resources by service ID";

        public const string AddServiceReferencesSummary = "Add service references";

        /// <summary>
        /// Per-service counterpart of the dashboard's summary for top-risky repositories across all
        /// connections.
        /// </summary>
        public const string GetTopRiskyRepositoriesForServiceSummary =
            "Get top-risky repositories for a service";
    }
}
