/*
 * Result type for the EULA agreement, adding nothing to HandlerResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.Onboarding.AgreeEula
{
    public class AgreeEulaCommandResponse : HandlerResponse
    {
    }
}
