/*
 * Enables real-time scanning for several repositories of one storage by sending one
 * single-repository enable request per repository through the mediator and then folding the
 * replies into one batched response. Every per-repository request carries the storage, connection,
 * workflow and user of the batch. The overall result is Error, MultiStatus or Success depending on
 * which replies failed. Each reply also becomes an operation entry with its HTTP status and
 * message.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.RTP;
using Jalridex.Mddso.Api.Mediator.RTP.Enable;

namespace Jalridex.Mddso.Api.Mediator.RTP.EnableBatched
{
    public class EnableRealTimeScanningBatchedHandler : IRequestHandler<EnableRealTimeScanningBatchedRequest, EnableRealTimeScanningBatchedResponse>
    {
        private readonly IMediator _mediator;

        public EnableRealTimeScanningBatchedHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<EnableRealTimeScanningBatchedResponse> Handle(EnableRealTimeScanningBatchedRequest request, CancellationToken cancellationToken)
        {
            // Select is lazy, so no request is sent until Task.WhenAll enumerates the sequence; at
            // that point all sends start together rather than one after another.
            var tasks = request.Repositories.Select(r => _mediator.Send(new EnableRealTimeScanningRequest
            {
                Connection = request.Connection,
                RepositoryId = r.RepositoryId,
                RepositoryName = r.RepositoryName,
                StorageId = request.StorageId,
                UserInfo = request.UserInfo,
                WorkflowId = request.WorkflowId
            }, cancellationToken));
            // WhenAll keeps input order, so responses line up with the repository list. If any
            // send throws, this await rethrows and no batched response is built.
            var responses = await Task.WhenAll(tasks);

            var errorResponse = responses.Any(r => r.Result.IsFailed());
            // Error only when every result is Error; any other mix that holds a failure is
            // MultiStatus. An empty repository list has no failures and gives Success.
            var allFailure = errorResponse && responses.All(r => r.Result == HandlerResponse.ResultType.Error);

            // Operations holds one entry per response, in repository order, so a caller can match
            // entries to the repositories it sent.
            return new EnableRealTimeScanningBatchedResponse
            {
                Result = allFailure
                        ? HandlerResponse.ResultType.Error
                        : errorResponse
                            ? HandlerResponse.ResultType.MultiStatus
                            : HandlerResponse.ResultType.Success,
                Operations = [.. responses.Select(r => new RealTimeScanningBatchedOperation
                {
                    RepositoryId = r.RepositoryId,
                    StatusCode = r.Result.MapToHttpStatusCode(),
                    ResponseMessage = r.ResponseMessage,
                    RepositoryName = r.RepositoryName
                })]
            };
        }
    }
}
