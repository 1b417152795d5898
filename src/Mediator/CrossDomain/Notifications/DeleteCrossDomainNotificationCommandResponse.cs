/*
 * Delete outcome; carries only the inherited result and message, no payload.
 */
using Jalridex.Mddso.Api.Domain.Http;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class DeleteCrossDomainNotificationCommandResponse : HandlerResponse
{
}
