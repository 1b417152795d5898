/*
 * Converts one package version returned by the package-versions query into an API record with its
 * vulnerabilities, dependencies and licenses.
 */
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageVersions;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class PackageVersionDto
{
    public required string Version { get; init; }
    public List<CveDto> Vulnerabilities { get; init; }
    public string SupplierName { get; init; }
    public DateTime? ReleaseDate { get; init; }
    public List<DependencyDto> Dependencies { get; init; }
    public LicensesDto Licenses { get; init; }

    public static PackageVersionDto FromEntity(GetPackageVersion packageVersion)
    {
        // As in PackageDto.FromEntity, PackageHelper removes aliased vulnerabilities before each
        // one is converted to CveDto. A null vulnerability list skips that step and stays null, as
        // do null dependencies and licenses.
        return new PackageVersionDto
        {
            Version = packageVersion.Version,
            Vulnerabilities = packageVersion.Vulnerabilities is not null
                ? PackageHelper.RemoveAliasedVulnerabilities(packageVersion.Vulnerabilities).Select(CveDto.FromModel)
                    .ToList()
                : null,
            SupplierName = packageVersion.SupplierName,
            ReleaseDate = packageVersion.ReleaseDate,
            Dependencies = packageVersion.Dependencies?.Select(DependencyDto.FromModel).ToList(),
            Licenses = packageVersion.Licenses is not null ? LicensesDto.FromModel(packageVersion.Licenses) : null,
        };
    }
}
