/*
 * Request for one stored core scan result, identified by a required scan result id.
 */
namespace Jalridex.Mddso.Api.Mediator.Files.GetCoreResult;

internal class GetFileCoreResultQuery : IRequest<GetFileCoreResultResponse>
{
    public required string ScanResultId { init; get; }
}
