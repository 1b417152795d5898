/*
 * Holds constant title and summary texts for workflow endpoints: paginated list, get by ID, list
 * by repository ID, create, update, partial update, scan source update, delete, and a workflow's
 * technology states.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForWorkflows
    {
        public const string WorkflowsControllerTitle = "Manage Workflows";

        public const string GetAllWorkflowsSummary = "List workflows (paginated)";

        public const string GetWorkflowByIdSummary = "Get a workflow by ID";

        public const string GetAllWorkflowsByRepositoryIdSummary = "List all workflows by repository ID";

        public const string CreateWorkflowSummary = "Create a workflow";

        public const string UpdateWorkflowSummary = "Update a workflow";

        /// <summary>
        /// The summaries separate full update from partial update, so the two endpoints differ in
        /// how much of a workflow they change.
        /// </summary>
        public const string PatchWorkflowSummary = "Partially update a workflow";

        public const string UpdateWorkflowScanSourceSummary = "Update a workflow scan source";

        public const string DeleteWorkflowByIdSummary = "Delete a workflow by ID";

        public const string GetWorkflowTechnologiesSummary =
            "Retrieve MetaDefender Core technology states for a workflow";
    }
}
