/*
 * Result type for the detach command, adding nothing to HandlerResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnroll
{
    public sealed class UnEnrollCommandResponse : HandlerResponse
    {
    }
}
