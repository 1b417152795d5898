using Mddso.Common.Data.Entities;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Extensions;

/// <summary>
/// Interface for scan schedule extension methods.
/// </summary>
public interface IScanScheduleExtension
{
    /// <summary>
    /// Retrieves the list of scan schedules from cache and database.
    /// </summary>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an enumerable of ScanScheduleDto objects.</returns>
    public Task<IEnumerable<ScheduledScanDto>> GetScanSchedules(CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves a scheduled scan by its ID from cache and database.
    /// </summary>
    /// <param name="id">The ID of the scheduled scan to retrieve.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the ScanScheduleDto object.</returns>
    public Task<ScheduledScanDto> GetScheduledScanById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the workflow names in the scheduled scans associated with the provided workflow.
    /// </summary>
    /// <param name="workflow">The workflow being updated.</param>
    /// <param name="cancellationToken">The cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A boolean value indicating if a scheduled scan using this workflow is created/exists</returns>
    public Task<bool> UpdateWorkflowScheduleNames(Workflow workflow, CancellationToken cancellationToken);
}
