namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Represents the response of the <see cref="SetGlobalHighsideConfigurationCommand"/> request
    /// and provides the result of the operation.
    /// </summary>
    public class SetGlobalHighsideConfigurationCommandResponse : HandlerResponse
    {
    }
}
