/*
 * Query message carrying the id of the package whose CVEs are requested.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageCves
{
    public class GetPackageCvesQueryRequest : IRequest<GetPackageCvesQueryResponse>
    {
        public required string Id { get; init; }
    }
}
