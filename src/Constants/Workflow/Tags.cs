namespace Jalridex.Mddso.Api.Constants.Workflow;

/// <summary>
/// OpenAPI tags of the workflow endpoints.
/// </summary>
internal static class Tags
{
    public const string ManageWorkflows = "Manage Workflows";
}
