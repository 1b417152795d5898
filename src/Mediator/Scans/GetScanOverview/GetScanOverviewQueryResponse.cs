/*
 * Overview result holding the first scan result found, or null.
 */
using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScanOverview;

public class GetScanOverviewQueryResponse: HandlerResponse
{
    public ScanResultDto? ScanResults { get; init; }
}
