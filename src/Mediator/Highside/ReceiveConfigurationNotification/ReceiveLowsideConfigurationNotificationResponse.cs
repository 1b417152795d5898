/*
 * Carries nothing beyond the inherited result fields the handler sets.
 */
namespace Jalridex.Mddso.Api.Mediator.Highside.ReceiveConfigurationNotification;

public class ReceiveLowsideConfigurationNotificationResponse : HandlerResponse
{
}
