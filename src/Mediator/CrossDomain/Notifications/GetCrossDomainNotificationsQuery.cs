/*
 * Mediator request with no parameters, asking for all cross-domain notifications.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class GetCrossDomainNotificationsQuery : IRequest<GetCrossDomainNotificationsQueryResponse>
{
}
