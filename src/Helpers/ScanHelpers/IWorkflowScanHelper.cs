namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Interface to provide helper methods for retrieving latest scan results for workflows.
/// </summary>
public interface IWorkflowScanHelper
{
    /// <summary>
    /// Retrieves a set of latest scanIds for scheduled scans.
    /// </summary>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a set of latest scanIds associated with all the scheduled scans.</returns>
    public Task<HashSet<string>> GetLatestScanIds(CancellationToken cancellationToken);
}
