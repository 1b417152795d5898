using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Interface to provide helper methods for scan-related operations.
/// </summary>
public interface IScanHelper
{
    /// <summary>
    /// Handles scan references and returns the appropriate scan response.
    /// </summary>
    /// <param name="request">The scan request object.</param>
    /// <param name="referencesToScan">List of references to scan.</param>
    /// <param name="workflow">The workflow to use for scanning.</param>
    /// <param name="cancellationToken">The cancellation token for asynchronous operations.</param>
    /// <returns>A task representing the asynchronous operation, containing the scan response.</returns>
    public Task<ScanResponse> HandleScanReferences(StartScanCommandRequest request,
        List<string> referencesToScan,
        Workflow workflow,
        CancellationToken cancellationToken);

    /// <summary>
    /// Handles scanning of artifacts and returns the appropriate scan response.
    /// </summary>
    /// <param name="request">The scan request object.</param>
    /// <param name="workflow">The workflow to use for scanning.</param>
    /// <param name="cancellationToken">The cancellation token for asynchronous operations.</param>
    /// <returns>A task representing the asynchronous operation, containing the scan response.</returns>
    public Task<ScanResponse> HandleScanArtifacts(StartScanCommandRequest request,
        Workflow workflow,
        CancellationToken cancellationToken);
    
    /// <summary>
    /// Gets references from the specified workflow and adds them to the provided list.
    /// </summary>
    /// <param name="request">The scan request object.</param>
    /// <param name="referencesToScan">List of references to scan.</param>
    /// <param name="workflow">The workflow containing references to scan.</param>
    public void GetReferencesFromWorkflow(StartScanCommandRequest request,
        List<string> referencesToScan,
        Workflow workflow);
}
