using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScansByServiceAndRepo;

/// <summary>
/// ScanResults is never null; it is empty unless the result is Success.
/// </summary>
public sealed class GetScansByServiceAndRepoResponse : HandlerResponse
{
    public IEnumerable<ScanResultDto> ScanResults { get; init; } = [];
}
