/*
 * Converts one SBOM step into its API shape through FromSbomStep. The step's command, number,
 * hash, severity and vulnerability figures are copied as they are. Each package is rebuilt with
 * its vulnerabilities, allowed and blocked licenses and file hashes.
 */
using Mddso.Common.Models;
using Mddso.Common.Models.CoreDtos;
using Jalridex.Mddso.Api.Dtos.Packages;

namespace Jalridex.Mddso.Api.Dtos.Scan;

public class StepDto
{
    public required string Command { get; set; }
    /// <summary>
    /// A null package list on the source becomes an empty list, so Packages is never null after
    /// FromSbomStep. Inside each package, a null vulnerability, license or hash collection stays
    /// null rather than empty.
    /// </summary>
    public required List<PackageDto> Packages { get; set; }
    public required int Step { get; set; }
    /// <summary>
    /// Copied as given from the source step and not recomputed from the per-severity counts.
    /// </summary>
    public required int VulnerabilityCount { get; init; }

    /// <summary>
    /// When the source step has no counts, every severity is set to zero, so this is never null
    /// after FromSbomStep.
    /// </summary>
    public required VulnerabilityCountsDto VulnerabilityCounts { get; init; }
    public string? Hash { get; init; }

    /// <summary>
    /// Not required: when the source step has no severity, FromSbomStep stores
    /// default(SeverityDto).
    /// </summary>
    public SeverityDto Severity { get; init; }

    public static StepDto FromSbomStep(SbomStep step)
    {
        // The Allowed and Blocked license sequences are built with Select and no ToList, so each
        // enumeration creates new LicenseInfoDto objects. A UsageRestrictionDto is always created
        // for every license. When the source license has no usage restriction, its Conditions,
        // Limitations and Permissions are all null.
        return new StepDto
        {
            Command = step.Command,

            Packages = step.Packages?.Select(p => new PackageDto
            {
                Ecosystem = p.Ecosystem,
                Id = p.Uid,
                Name = p.PackageName,
                Version = p.PackageVersion,
                Vulnerabilities = p.Vulnerabilities?.Select(CveDto.FromCve).ToList(),
                Licenses = p.Licenses is not null ? new LicensesDto
                {
                    Allowed = p.Licenses.Allowed?.Select(l => new LicenseInfoDto
                    {
                        Id = l.Id,
                        Category = l.Category,
                        Url = l.Category,
                        UsageRestriction = new UsageRestrictionDto
                        {
                            Conditions = l.UsageRestriction?.Conditions,
                            Limitations = l.UsageRestriction?.Limitations,
                            Permissions = l.UsageRestriction?.Permissions,
                        }
                    }),
                    Blocked = p.Licenses.Blocked?.Select(l => new LicenseInfoDto
                    {
                        Id = l.Id,
                        Category = l.Category,
                        Url = l.Category,
                        UsageRestriction = new UsageRestrictionDto
                        {
                            Conditions = l.UsageRestriction?.Conditions,
                            Limitations = l.UsageRestriction?.Limitations,
                            Permissions = l.UsageRestriction?.Permissions,
                        }
                    })
                } : null,
                Hashes = p.Hashes?.Select(h => new HashDto
                {
                    FileName = h.FileName,
                    Sha256 = h.Sha256,
                }).ToList()
            }).ToList() ?? [],
            Step = step.Step,
            VulnerabilityCount = step.VulnerabilityCount,
            VulnerabilityCounts = step.VulnerabilityCounts != null
                ? new VulnerabilityCountsDto
                {
                    Critical = step.VulnerabilityCounts.Critical,
                    High = step.VulnerabilityCounts.High,
                    Medium = step.VulnerabilityCounts.Medium,
                    Low = step.VulnerabilityCounts.Low,
                    Unknown = step.VulnerabilityCounts.Unknown,
                }
                : new VulnerabilityCountsDto
                {
                    Critical = 0,
                    High = 0,
                    Medium = 0,
                    Low = 0,
                    Unknown = 0,
                },
            Hash = step.Sha256,
            Severity = step.Severity ?? default,
        };
    }
}
