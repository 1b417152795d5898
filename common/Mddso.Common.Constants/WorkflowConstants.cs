namespace Mddso.Common.Constants;

/// <summary>
/// Well-known workflow values.
/// </summary>
public static class WorkflowConstants
{
    /// <summary>
    /// The id scans carry when started without a workflow; it names the built-in default workflow,
    /// which need not be stored (see Workflow.CreateDefaultWorkflow).
    /// </summary>
    public const string DefaultWorkflowId = "default";

    public const string DefaultWorkflowName = "Default Workflow";
}
