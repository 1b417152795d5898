/*
 * Delete result with no payload beyond the inherited Result and message.
 */
namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.DeleteGlobalLabelKey;

public class DeleteGlobalLabelKeyCommandResponse : HandlerResponse
{
}
