/*
 * Response holding a package's labels, set to an empty list on failure paths.
 */
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageLabels
{
    public class GetPackageLabelsQueryResponse : HandlerResponse
    {
        public List<PackageLabel>? Labels { get; init; }
    }
}
