/*
 * Holds constant title and summary texts for dashboard endpoints: the summary with trend series
 * and top-risky repositories across all connections.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForDashboard
    {
        public const string DashboardControllerTitle = "Manage Dashboard";

        public const string GetDashboardSummary = "Get the dashboard summary and trends time-series";

        public const string GetTopRiskyRepositoriesSummary = "Get top-risky repositories across all connections";
    }
}
