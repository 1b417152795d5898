/*
 * Response that carries a single package, which stays null when none is set.
 */
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Controllers;

public class GetPackageResponse : HandlerResponse
{
    public PackageDto? Package { get; init; }
}
