/*
 * Scan query result: the inherited status fields plus the sorted scan DTOs.
 */
using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScans;

public class GetScansQueryResponse : HandlerResponse
{
  internal IEnumerable<ScanResultDto>? ScanResults;
}
