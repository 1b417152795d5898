/*
 * Query message carrying the package Uid for GetPackageByUidQueryHandler.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageByUid
{
    public class GetPackageByUidQueryRequest : IRequest<GetPackageByUidQueryResponse>
    {
        public required string Uid { get; init; }
    }
}
