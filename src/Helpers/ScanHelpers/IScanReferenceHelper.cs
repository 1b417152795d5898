using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Interface to provide helper methods for handling scan references.
/// </summary>
public interface IScanReferenceHelper
{
    /// <summary>
    /// Handles a list of repository references for scanning.
    /// </summary>
    /// <param name="userInfo">The user information.</param>
    /// <param name="startScanDto">The scan request object.</param>
    /// <param name="repoReferences">List of repository references to scan.</param>
    /// <param name="workflow">The workflow to use for scanning.</param>
    /// <param name="failedOperations">List of failed operations to update.</param>
    /// <param name="cancellationToken">The cancellation token for asynchronous operations.</param>
    /// <returns>A task representing the asynchronous operation, containing an enumerable of scan IDs.</returns>
    public Task<IEnumerable<string>> HandleReferences(
     UserInfo userInfo,
     StartScanCommandRequest startScanDto,
     List<string> repoReferences,
     Workflow workflow,
     List<string> failedOperations,
     CancellationToken cancellationToken);

    /// <summary>
    /// Handles a single repository reference for scanning.
    /// </summary>
    /// <param name="userInfo">The user information.</param>
    /// <param name="startScanDto">The scan request object.</param>
    /// <param name="repoReference">The repository reference to scan.</param>
    /// <param name="workflow">The workflow to use for scanning.</param>
    /// <param name="failedOperations">List of failed operations to update.</param>
    /// <param name="cancellationToken">The cancellation token for asynchronous operations.</param>
    /// <returns>A task representing the asynchronous operation, containing the scan ID or an empty string.</returns>
    Task<string> HandleSingleReference(
        UserInfo userInfo,
        StartScanCommandRequest startScanDto,
        string repoReference,
        Workflow workflow,
        List<string> failedOperations,
        CancellationToken cancellationToken);

    /// <summary>
    /// Handles an artifact or package for scanning.
    /// </summary>
    /// <param name="userInfo">The user information.</param>
    /// <param name="startScanDto">The scan request object.</param>
    /// <param name="workflow">The workflow to use for scanning.</param>
    /// <param name="failedOperations">List of failed operations to update.</param>
    /// <param name="cancellationToken">The cancellation token for asynchronous operations.</param>
    /// <returns>A task representing the asynchronous operation, containing the scan ID or an empty string.</returns>
    Task<string> HandleArtifactOrPackage(
        UserInfo userInfo,
        StartScanCommandRequest startScanDto,
        Workflow workflow,
        List<string> failedOperations,
        CancellationToken cancellationToken);
}
