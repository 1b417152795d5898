/*
 * Response that carries the packages matched by a label search, starting as an empty list.
 */
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Controllers;

public class SearchPackagesByLabelDtoResponse : HandlerResponse
{
    public List<PackageDto> Packages { get; init; } = [];
}
