namespace Jalridex.Mddso.Api.Helpers.Workflows;

/// <summary>
/// Interface for resolving workflows - either retrieving an existing one or creating a temporary one.
/// </summary>
public interface IWorkflowResolver
{
    /// <summary>
    /// Resolves a workflow by ID, or creates a temporary workflow if the ID is "Temporary" and no workflow exists.
    /// </summary>
    /// <param name="workflowId">The workflow ID or "Temporary" string.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A result containing the resolved or created workflow.</returns>
    Task<WorkflowResolutionResult> ResolveOrCreateTemporary(string workflowId, CancellationToken cancellationToken);

    /// <summary>
    /// Validates that a workflow exists for a non-temporary workflow ID.
    /// </summary>
    /// <param name="workflowId">The workflow ID.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A result indicating whether the workflow exists.</returns>
    Task<WorkflowResolutionResult> ValidateExists(string workflowId, CancellationToken cancellationToken);
}

/// <summary>
/// Status of workflow resolution.
/// </summary>
public enum WorkflowResolutionStatus
{
    /// <summary>
    /// Workflow was successfully resolved.
    /// </summary>
    Resolved,

    /// <summary>
    /// Workflow not found.
    /// </summary>
    NotFound,

    /// <summary>
    /// Workflow was deleted (can occur when re-fetching Temporary).
    /// </summary>
    Deleted,

    /// <summary>
    /// Failed to create temporary workflow.
    /// </summary>
    TemporaryCreationFailed
}
