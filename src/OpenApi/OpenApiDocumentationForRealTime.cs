/*
 * Holds constant title and summary texts for real-time protection endpoints at two levels, a whole
 * connection or a single repository. Enabling is summarised only for several repositories at once,
 * while disabling and deleting scan protection each have a connection and a repository variant.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForRealTime
    {
        public const string RealTimeControllerTitle = "Manage Real-Time Protection";
        public const string EnableRealTimeForMultipleRepositoriesSummary =
            "Enable real-time protection for multiple repositories";

        public const string DisableRealTimeForConnectionSummary = "Disable real-time protection for connection";

        public const string DisableRealTimeForRepositorySummary = "Disable real-time protection for repository";

        public const string GetConnectionsWithRealTimeEnabledSummary =
            "List connections with real-time protection enabled";

        public const string GetRealTimeScansSummary = "List ongoing real-time protection scans for connection";

        public const string DeleteRealTimeScanForConnectionSummary =
            "Delete real-time scan protection for connection";

        public const string DeleteRealTimeScanForRepositorySummary =
            "Delete real-time scan protection for repository";
    }
}
