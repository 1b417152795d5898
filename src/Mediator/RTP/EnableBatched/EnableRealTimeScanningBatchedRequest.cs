/*
 * Batch enable request: one storage, connection, workflow and user shared by every entry in
 * Repositories, each of which becomes its own single-repository request.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.RTP;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.RTP.EnableBatched
{
    public class EnableRealTimeScanningBatchedRequest : IRequest<EnableRealTimeScanningBatchedResponse>
    {
        public required string StorageId { get; init; }
        public required IEnumerable<EnableRealTimeScanningBatchedDto.RtpRepositoryDto> Repositories { get; init; }
        public required string Connection { get; init; }
        public required string WorkflowId { get; init; }
        public required UserInfo UserInfo { get; init; }
    }
}
