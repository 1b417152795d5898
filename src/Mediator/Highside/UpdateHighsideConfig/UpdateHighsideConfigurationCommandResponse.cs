/*
 * Response for the highside configuration update; it adds no members to HandlerResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.Highside.UpdateHighsideConfig;

public class UpdateHighsideConfigurationCommandResponse : HandlerResponse
{
    public UpdateHighsideConfigurationCommandResponse() { }
}
