/*
 * Batched enable outcome: an overall result plus one operation per repository with its HTTP status
 * code, name and id; the handler also fills each operation's inherited ResponseMessage.
 */
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.RTP.EnableBatched
{
    public class EnableRealTimeScanningBatchedResponse : HandlerResponse
    {
        public required IEnumerable<RealTimeScanningBatchedOperation> Operations { get; init; }
    }


    public class RealTimeScanningBatchedOperation : HandlerResponse
    {
        public required int StatusCode { get; init; }
        public required string RepositoryName { get; init; }
        public required string RepositoryId { get; init; }
    }
}
