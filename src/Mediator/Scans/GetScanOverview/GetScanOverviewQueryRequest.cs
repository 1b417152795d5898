/*
 * Asks for the overview of the scan whose id is given.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScanOverview;

public class GetScanOverviewQueryRequest : IRequest<GetScanOverviewQueryResponse>
{
    public required string Id { get; init; }
}
