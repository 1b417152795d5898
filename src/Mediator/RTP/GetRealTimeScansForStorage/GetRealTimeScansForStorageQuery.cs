/*
 * Asks, by storage id, for that storage's real-time scans and aggregated scan information.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.RTP.GetRealTimeScansForStorage
{
    public class GetRealTimeScansForStorageQuery : IRequest<GetRealTimeScansForStorageResponse>
    {
        public required string StorageId { get; init; }
    }
}
