/*
 * Query message carrying the id of the package whose labels are requested.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageLabels
{
    public class GetPackageLabelsQueryRequest : IRequest<GetPackageLabelsQueryResponse>
    {
        public required string PackageId { get; init; }
    }
}
