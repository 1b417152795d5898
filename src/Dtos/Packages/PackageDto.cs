/*
 * Builds API records for packages. FromEntity turns a stored Package into a PackageDto, and
 * FromSourceCodePackage turns a SourceCodePackage into the separate SourceCodePackageDto.
 * FromEntity first removes aliased vulnerabilities, then reuses that reduced set for the returned
 * Vulnerabilities and for the derived Impact and RecommendedVersion, so all three describe the
 * same vulnerabilities. Nested objects or collections that are null in the source stay null, and
 * non-null collections are materialized into lists.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Helpers.Convertors;
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Helpers.Packages;
using Jalridex.Mddso.Api.Models.Packages;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class PackageDto
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Version { get; init; }
    public required string Ecosystem { get; init; }
    public bool? Archive { get; init; }
    public bool? Executable { get; init; }
    public string Uid { get; init; }
    public string PackageType { get; init; }
    public LicensesDto Licenses { get; init; }
    /// <summary>
    /// Repositories and DirectFiles have setters, so they can be filled or replaced after the
    /// record is built.
    /// </summary>
    public List<RepositoryReferenceDto> Repositories { get; set; }
    public List<DirectFilePackageDto> DirectFiles { get; set; }
    public List<HashDto> Hashes { get; init; }
    public List<CveDto> Vulnerabilities { get; init; }
    public List<DependencyDto> Dependencies { get; init; }
    public string SupplierName { get; init; }
    public DateTime? ReleaseDate { get; init; }
    public List<PackageLabelDto> Labels { get; init; }
    public LatestPackageInfoDto Latest { get; init; }
    public DateTime? CreatedAt { get; init; }
    public DateTime? LastUpdated { get; init; }
    /// <summary>
    /// Impact and RecommendedVersion are not copied from the entity. FromEntity computes them from
    /// its vulnerabilities.
    /// </summary>
    public SecuritySuggestionImpact Impact { get; init; }
    public string RecommendedVersion { get; init; }

    /// <summary>
    /// The order matters here: alias removal runs before the vulnerabilities are converted and
    /// before they reach the impact calculator and the version helper.
    /// </summary>
    public static PackageDto FromEntity(Package package)
    {
        // A null vulnerability list skips the helper entirely, leaving both this value and the
        // converted list null.
        var nonAliasedVulnerabilities = package.Vulnerabilities is null
            ? null
            : PackageHelper.RemoveAliasedVulnerabilities(package.Vulnerabilities);

        var vulnerabilities = nonAliasedVulnerabilities is not null
            ? nonAliasedVulnerabilities.Select(CveDto.FromModel).ToList()
            : null;

        // Impact receives the model-level non-aliased list, while RecommendedVersion receives the
        // converted CveDto list plus the current version string. Either may receive null when the
        // package has no vulnerability list.
        return new PackageDto
        {
            Id = package.Id,
            Name = package.Name,
            Version = package.Version,
            Ecosystem = package.Ecosystem,
            Archive = package.Archive,
            Executable = package.Executable,
            Uid = package.Uid,
            PackageType = package.PackageType,
            Licenses = package.Licenses is not null ? LicensesDto.FromModel(package.Licenses) : null,
            Repositories = package.Repositories?.Select(RepositoryReferenceDto.FromModel).ToList(),
            Hashes = package.Hashes?.Select(HashDto.FromModel).ToList(),
            Vulnerabilities = vulnerabilities,
            Dependencies = package.Dependencies?.Select(DependencyDto.FromModel).ToList(),
            SupplierName = package.SupplierName,
            ReleaseDate = package.ReleaseDate,
            Labels = package.Labels?.Select(PackageLabelDto.FromModel).ToList(),
            Latest = package.Latest is not null ? LatestPackageInfoDto.FromModel(package.Latest) : null,
            CreatedAt = package.CreatedAt,
            LastUpdated = package.LastUpdated,
            Impact = SecuritySuggestionImpactCalculator.Calculate(nonAliasedVulnerabilities),
            RecommendedVersion = RecommendedVersionHelper.Compute(package.Version, vulnerabilities),
        };
    }

    /// <summary>
    /// Unlike FromEntity, this maps vulnerabilities as SBOM vulnerabilities with no alias removal
    /// and computes no impact or recommended version. The package's Uid becomes PackageId.
    /// </summary>
    public static SourceCodePackageDto FromSourceCodePackage(SourceCodePackage package)
    {
        // Counts, licenses and latest info are mapped only when present. Lists are materialized,
        // and null sources stay null.
        return new SourceCodePackageDto
        {
            PackageId = package.Uid,
            Ecosystem = package.Ecosystem,
            Group = package.Group,
            PackageName = package.PackageName,
            PackageVersion = package.PackageVersion,
            Target = package.Target,
            Licenses = package.Licenses is not null ? LicensesDto.FromModel(package.Licenses) : null,
            Vulnerabilities = package.Vulnerabilities?.Select(SbomVulnerabilityDto.FromModel).ToList(),
            VulnerabilityCounts = package.VulnerabilityCounts is not null
                ? VulnerabilityCountsDto.FromModel(package.VulnerabilityCounts)
                : null,
            Dependencies = package.Dependencies?.Select(DependencyDto.FromModel).ToList(),
            Latest = package.Latest is not null ? LatestPackageInfoDto.FromModel(package.Latest) : null,
            Labels = package.Labels?.Select(PackageLabelDto.FromModel).ToList(),
        };
    }
}
