namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// A job: a scan schedule (not run yet) or an executed scan, with its target, results and status.
/// </summary>
public sealed class JobDto
{
    public required string JobId { get; init; }

    public string? Name { get; init; }

    public int Priority { get; init; }

    public JobTriggerType TriggerType { get; init; }

    public JobStorageDto? Storage { get; init; }

    public JobRepositoryDto? Repository { get; init; }

    /// <summary>
    /// Null for a schedule, which has no results yet.
    /// </summary>
    public JobScanInformationDto? ScanInformation { get; init; }

    public JobScanStatusDto? ScanStatus { get; init; }

    public string? Metadata { get; init; }
}
