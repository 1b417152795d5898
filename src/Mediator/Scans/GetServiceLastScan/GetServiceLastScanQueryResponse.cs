using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetServiceLastScan;

/// <summary>
/// ScanResults is never null; it is empty when nothing was found.
/// </summary>
public sealed class GetServiceLastScanQueryResponse : HandlerResponse
{
    public IEnumerable<ScanResultDto> ScanResults { get; init; } = [];
}
