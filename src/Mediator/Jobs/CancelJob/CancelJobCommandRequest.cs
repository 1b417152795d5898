/*
 * Carries the required job id and the caller's UserInfo, which is forwarded to delete and stop
 * requests.
 */
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.CancelJob;

public sealed class CancelJobCommandRequest : IRequest<CancelJobCommandResponse>
{
    public required string JobId { get; init; }

    public required UserInfo UserInfo { get; init; }
}
