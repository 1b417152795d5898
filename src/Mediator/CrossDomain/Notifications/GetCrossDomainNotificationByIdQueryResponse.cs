/*
 * Lookup result; Notification is set only on Success and stays null on NotFound.
 */
using Jalridex.Mddso.Api.Domain.Http;
using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class GetCrossDomainNotificationByIdQueryResponse : HandlerResponse
{
	public CrossDomainNotificationDto? Notification { get; init; }
}
