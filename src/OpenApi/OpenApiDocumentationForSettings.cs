/*
 * Holds constant title and summary texts for settings endpoints in three groups: SMTP, Jira and
 * Teams. SMTP is summarised as a single configuration with add, partial update and get, while Jira
 * and Teams each have many configurations with list, get, update and delete by ID; Jira also lists
 * its projects.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForSettings
    {
        public const string SettingsControllerTitle = "Manage Settings";

        public const string AddSmtpSummary = "Add a SMTP configuration";

        public const string PatchSmtpSummary = "Partially update SMTP configuration";

        public const string GetSmtpSummary = "Get a SMTP configuration";

        public const string AddJiraSummary = "Add a Jira configuration";

        public const string GetAllJiraSummary = "Get all Jira configurations";

        public const string GetJiraByIdSummary = "Get a Jira configuration by ID";

        public const string GetJiraProjectsSummary = "Get Jira projects";

        public const string UpdateJiraByIdSummary = "Update a Jira configuration by ID";

        public const string DeleteJiraByIdSummary = "Delete a Jira configuration by ID";

        public const string AddTeamsSummary = "Add a Teams configuration";

        public const string GetAllTeamsSummary = "Get all Teams configurations";

        public const string GetTeamsByIdSummary = "Get a Teams configuration by ID";

        public const string UpdateTeamsByIdSummary = "Update a Teams configuration by ID";

        public const string DeleteTeamsByIdSummary = "Delete a Teams configuration by ID";
    }
}
