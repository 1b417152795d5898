using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Dtos.Packages;

/// <summary>
/// Dedicated DTO for source-code packages.
/// Does not retain any consumer-package fields (hashes, directFiles, PackageType,
/// ReleaseDate, etc.)
/// </summary>
public class SourceCodePackageDto
{
    /// <summary>
    /// Stable identifier for the source-code package (its Uid).
    /// </summary>
    public required string PackageId { get; init; }

    /// <summary>
    /// These four required fields identify the package and must be set by every creator.
    /// </summary>
    public required string Ecosystem { get; init; }

    public required string Group { get; init; }

    public required string PackageName { get; init; }

    public required string PackageVersion { get; init; }

    /// <summary>
    /// Settable, unlike the identifying fields, so these can be filled in after construction.
    /// </summary>
    public string Target { get; set; }
    public LicensesDto Licenses { get; set; }
    public IList<SbomVulnerabilityDto> Vulnerabilities { get; set; }
    public VulnerabilityCountsDto VulnerabilityCounts { get; set; }
    public IList<DependencyDto> Dependencies { get; set; }

    public List<PackageLabelDto> Labels { get; init; }
    public LatestPackageInfoDto Latest { get; init; }
}
