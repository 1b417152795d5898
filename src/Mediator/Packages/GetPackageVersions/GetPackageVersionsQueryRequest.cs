/*
 * Query for one package's versions; an ecosystem of "unknown" is sent on without an ecosystem
 * filter.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageVersions;

public class GetPackageVersionsQueryRequest : IRequest<GetPackageVersionsQueryResponse>
{
    public required string PackageName { get; init; }
    public required string Ecosystem { get; init; }
}
