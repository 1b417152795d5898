/*
 * Holds a job's scanning and discovery states, with scan and upload progress values that may be
 * null.
 */
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Where a job's scan stands.
/// </summary>
public sealed class JobScanStatusDto
{
    public ScanningState ScanningState { get; init; }

    public DiscoveryState DiscoveryState { get; init; }

    public int? ScanProgress { get; init; }

    public int? UploadProgress { get; init; }
}
