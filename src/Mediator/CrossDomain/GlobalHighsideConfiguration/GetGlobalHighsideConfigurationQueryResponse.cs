using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Represents the response of the <see cref="GetGlobalHighsideConfigurationQuery"/> request
    /// and provides the retrieved global configuration for the highside. Configuration might be null
    /// </summary>
    public class GetGlobalHighsideConfigurationQueryResponse : HandlerResponse
    {
        /// <summary>
        /// Gets the global highside configuration
        /// </summary>
        public GlobalHighsideConfigurationDto? Configuration { get; init; }
    }
}
