/*
 * Disable handler's response; it adds nothing to HandlerResponse's result and message.
 */
namespace Jalridex.Mddso.Api.Mediator.RTP.Disable;

public class DisableRealTimeScanningResponse : HandlerResponse
{
}
