/*
 * Converts a Dependency model into its API form by copying its identity fields and mapping nested
 * vulnerabilities and counts into their DTOs.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class DependencyDto
{
    public required string Ecosystem { get; init; }
    public required string Group { get; init; }
    public required string PackageName { get; init; }
    public required string PackageVersion { get; init; }
    /// <summary>
    /// Has a setter, unlike the other members, so it can be replaced after construction.
    /// </summary>
    public IList<SbomVulnerabilityDto> Vulnerabilities { get; set; }
    public VulnerabilityCountsDto VulnerabilityCounts { get; init; }

    public static DependencyDto FromModel(Dependency dependency)
    {
        // Null entries in the vulnerability list are dropped before mapping, and a null list stays
        // null instead of becoming empty. Counts also stay null when absent instead of defaulting
        // to zeros.
        return new DependencyDto
        {
            Ecosystem = dependency.Ecosystem,
            Group = dependency.Group,
            PackageName = dependency.PackageName,
            PackageVersion = dependency.PackageVersion,
            Vulnerabilities = dependency.Vulnerabilities?.Where(v => v is not null)
                .Select(v => SbomVulnerabilityDto.FromModel(v)).ToList(),
            VulnerabilityCounts = dependency.VulnerabilityCounts is not null
                ? VulnerabilityCountsDto.FromModel(dependency.VulnerabilityCounts)
                : null,
        };
    }
}
