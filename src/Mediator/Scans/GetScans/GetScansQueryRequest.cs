/*
 * Carries the optional scan filter properties that GetScansQueryHandler receives through MediatR.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScans;

public sealed class GetScansQueryRequest : IRequest<GetScansQueryResponse>
{
    public ScanPropertiesDto? ScanProperties { get; init; }
}
