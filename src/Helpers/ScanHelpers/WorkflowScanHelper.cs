/*
 * Collects the IDs that the advanced scan repository reports as latest for each repository branch.
 * Only completed scans that are not manual are counted, and the IDs go into a set.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public class WorkflowScanHelper(IScanAdvancedRepository scanAdvancedRepository)
    : IWorkflowScanHelper
{
    public async Task<HashSet<string>> GetLatestScanIds(CancellationToken cancellationToken)
    {
        // Get the latest scan ID per repository and branch
        List<string> latestScanIds = await scanAdvancedRepository.GetLatestScanIdsPerRepoBranch(
            s => s.ScanningState == ScanningState.Completed && s.ScanType != ScanType.Manual,
            cancellationToken);

        // ToHashSet drops duplicate IDs and gives callers constant-time Contains checks.
        return latestScanIds.ToHashSet();
    }
}
