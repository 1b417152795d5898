/*
 * Response that carries a package's CVE list, which starts empty rather than null.
 */
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Controllers;

public class GetPackageCvesDtoResponse : HandlerResponse
{
    public List<CveDto> Cves { get; init; } = [];
}
