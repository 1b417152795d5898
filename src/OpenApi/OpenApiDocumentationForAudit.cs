/*
 * Holds constant title and summary texts for the audit endpoints' API documentation.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForAudit
    {
        public const string AuditControllerTitle = "Manage Audit";

        public const string GetAuditEventsSummary = "List audit events";
    }
}
