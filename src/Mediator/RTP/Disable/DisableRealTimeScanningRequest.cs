/*
 * Input for the disable handler: a storage, an optional repository to target a single scan, and
 * the acting user.
 */
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.RTP.Disable;

public class DisableRealTimeScanningRequest : IRequest<DisableRealTimeScanningResponse>
{
    public required string StorageId { get; init; }
    public string? RepositoryId { get; init; }
    public required UserInfo UserInfo { get; init; }
}
