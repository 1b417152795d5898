/*
 * Request type asking for the default storage's identifier, carrying the calling user's
 * information.
 */
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Service.GetDefaultService;

public class GetDefaultServiceQuery : IRequest<GetDefaultServiceQueryResponse>
{
    public required UserInfo UserInfo { init; get; }
}
