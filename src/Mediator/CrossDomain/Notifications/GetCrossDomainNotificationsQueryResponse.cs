/*
 * Result listing all notifications; Notifications is an empty array unless initialised otherwise.
 */
using Jalridex.Mddso.Api.Domain.Http;
using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class GetCrossDomainNotificationsQueryResponse : HandlerResponse
{
	public IEnumerable<CrossDomainNotificationDto> Notifications { get; init; } = Array.Empty<CrossDomainNotificationDto>();
}
