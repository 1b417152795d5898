using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Results of an executed job: counts per finding type, licences, workflow and packages.
/// </summary>
public sealed class JobScanInformationDto
{
    public int FilesProcessed { get; init; }

    public required JobMalwareCountsDto Malware { get; init; }

    public required JobSecretsCountsDto Secrets { get; init; }

    public required JobVulnerabilityCountsDto Vulnerabilities { get; init; }

    public required LicenseInformation Licenses { get; init; }

    /// <summary>
    /// Null when the job's workflow no longer exists.
    /// </summary>
    public WorkflowInformation? Workflow { get; init; }

    public required PackageInformation Package { get; init; }

    public DateTime ScannedOn { get; init; }

    public DateTime? StopTime { get; init; }

    public required string TriggerEvent { get; init; }

    /// <summary>
    /// Filled only in a job's detail.
    /// </summary>
    public IEnumerable<string>? Errors { get; init; }
}
