/*
 * Mediator query carrying the required package identifier for the update-instruction lookup.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageUpdateInstructions;

public class GetPackageUpdateInstructionsQueryRequest : IRequest<GetPackageUpdateInstructionsQueryResponse>
{
    public required string Id { get; init; }
}
