/*
 * Holds title and summaries for webhook scan events; the no-auth variant needs a custom header and
 * body, the other only a custom body.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForWebhooks
    {
        public const string WebhookControllerTitle = "Manage Webhooks";

        public const string HandleNoAuthScanEventSummary =
            "Handles a scan event triggered by a webhook. Requires a custom header and a body.";

        public const string HandleScanEventSummary =
            "Handles a scan event triggered by a webhook. Requires a custom body.";
    }
}
