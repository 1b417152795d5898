/*
 * Covers creating, listing, reading, updating and deleting projects, plus attaching and detaching
 * workflows and connections.
 */
namespace Jalridex.Mddso.Api.OpenApi;

/// <summary>
/// Swagger / OpenAPI summary strings for the Projects controller.
/// </summary>
internal static class OpenApiDocumentationForProjects
{
    public const string ProjectsControllerTitle = "Manage Projects";

    public const string CreateProjectSummary = "Create a project";

    public const string ListProjectsSummary = "List projects";

    public const string GetProjectByIdSummary = "Get a project by ID";

    public const string UpdateProjectSummary = "Update a project";

    public const string AttachWorkflowsSummary = "Attach workflows to a project";

    public const string DetachWorkflowsSummary = "Detach workflows from a project";

    /// <summary>
    /// Storage, connection and service name one thing here: the member says Storages while its text
    /// says connections (services).
    /// </summary>
    public const string AttachStoragesSummary = "Attach connections (services) to a project";

    public const string DetachStoragesSummary = "Detach connections (services) from a project";

    public const string DeleteProjectSummary = "Delete a project";
}
