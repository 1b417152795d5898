namespace Mddso.Common.Data.Repositories.Mdss;

/// <summary>
/// Writes to the scan schedules table that the gateway needs directly.
/// </summary>
public interface IScanScheduleRepository
{
    /// <summary>
    /// Sets WorkflowName in the extension properties of every schedule of this workflow. True when
    /// the update ran (also when no schedule uses the workflow), false when it failed.
    /// </summary>
    Task<bool> UpdateWorkflowScheduleNames(string workflowId, string workflowName, CancellationToken cancellationToken = default);
}
