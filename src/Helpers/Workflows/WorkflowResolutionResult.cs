using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Helpers.Workflows;

/// <summary>
/// Result of workflow ID resolution for processing file/finding events.
/// </summary>
public sealed class WorkflowResolutionResult
{
    /// <summary>
    /// Gets resolution outcome.
    /// </summary>
    public required WorkflowResolutionStatus Status { get; init; }

    /// <summary>
    /// Gets resolved workflow on successful resolution.
    /// </summary>
    public Workflow? Workflow { get; init; }

    /// <summary>
    /// Gets workflow identifier context used during resolution.
    /// </summary>
    public string? WorkflowId { get; init; }

    /// <summary>
    /// Gets optional diagnostic message when resolution fails.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// Gets a value indicating whether resolution succeeded and provided a workflow.
    /// </summary>
    public bool IsResolved => Status == WorkflowResolutionStatus.Resolved && Workflow is not null;

    /// <summary>
    /// Creates successful resolution result.
    /// </summary>
    /// <param name="workflow">Resolved workflow entity.</param>
    /// <returns>Successful resolution result.</returns>
    public static WorkflowResolutionResult Resolved(Workflow workflow) => new()
    {
        Status = WorkflowResolutionStatus.Resolved,
        Workflow = workflow
    };

    /// <summary>
    /// Creates failed resolution result.
    /// </summary>
    /// <param name="status">Failure status.</param>
    /// <param name="workflowId">Workflow identifier context.</param>
    /// <param name="message">Optional diagnostic message.</param>
    /// <returns>Failed resolution result.</returns>
    public static WorkflowResolutionResult Failure(
        WorkflowResolutionStatus status,
        string? workflowId,
        string message) => new()
        {
            Status = status,
            WorkflowId = workflowId,
            Message = message
        };
}
