/*
 * Response shapes for the versions query. The outer type echoes the requested name and ecosystem
 * and holds a list that is empty on every non-success path. Each GetPackageVersion carries one
 * version's vulnerabilities, supplier, release date, dependencies and licenses.
 */
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageVersions;

public class GetPackageVersionsQueryResponse : HandlerResponse
{
    public required string PackageName { get; init; }
    public required string Ecosystem { get; init; }
    public required List<GetPackageVersion> Versions { get; init; }
}

public class GetPackageVersion
{
    public required string Version { get; init; }
    public List<Cve>? Vulnerabilities { get; init; }
    public string? SupplierName { get; init; }
    public DateTime? ReleaseDate { get; init; }
    public List<Dependency>? Dependencies { get; init; }
    public Licenses? Licenses { get; init; }
}
