/*
 * Query message carrying the package id for GetPackageByIdQueryHandler.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageById
{
    public class GetPackageByIdQueryRequest : IRequest<GetPackageByIdQueryResponse>
    {
        public required string Id { get; init; }
    }
}
