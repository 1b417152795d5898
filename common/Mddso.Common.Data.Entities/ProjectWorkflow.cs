namespace Mddso.Common.Data.Entities;

/// <summary>
/// Links a workflow to a project.
/// </summary>
public class ProjectWorkflow
{
    public string ProjectId { get; set; } = string.Empty;

    public string WorkflowId { get; set; } = string.Empty;
}
