/*
 * Response that lists a package's versions, under its name and ecosystem. All three members are
 * required, so every object initializer must set them.
 */
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Controllers;

public class GetPackageVersionsDtoResponse : HandlerResponse
{
    public required string PackageName { get; init; }
    public required string Ecosystem { get; init; }
    public required List<PackageVersionDto> Versions { get; init; }
}
