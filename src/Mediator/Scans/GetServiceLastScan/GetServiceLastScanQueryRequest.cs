using MediatR;
using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetServiceLastScan;

/// <summary>
/// Asks for the latest scan result of each repository of one service (storage).
/// </summary>
public sealed class GetServiceLastScanQueryRequest : IRequest<GetServiceLastScanQueryResponse>
{
    public required string ServiceId { get; init; }

    /// <summary>
    /// Filters applied when picking the latest results.
    /// </summary>
    public required ScanPropertiesDto ScanProperties { get; init; }
}
