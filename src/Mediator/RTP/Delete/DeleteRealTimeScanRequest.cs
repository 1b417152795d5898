/*
 * Input for the delete handler: a storage, an optional repository narrowing the delete to one
 * scan, the acting user, and the force flag.
 */
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.RTP.Delete;

public class DeleteRealTimeScanRequest : IRequest<DeleteRealTimeScanResponse>
{
    public required string StorageId { get; init; }
    public required UserInfo UserInfo { get; init; }
    public string? RepositoryId { get; init; }
    public required bool ForceDelete { get; init; }
}
