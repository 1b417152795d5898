/*
 * Response carrying the enriched core scan result, which stays unset when not found.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Mediator.Files.GetCoreResult;

internal class GetFileCoreResultResponse : HandlerResponse
{
    public CoreScanResultRest CoreScanResult { init; get; }
}
