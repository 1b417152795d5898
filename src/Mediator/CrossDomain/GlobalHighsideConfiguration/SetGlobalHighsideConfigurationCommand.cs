using MediatR;
using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Provides a method to set the global highside configuration.
    /// </summary>
	public class SetGlobalHighsideConfigurationCommand : IRequest<SetGlobalHighsideConfigurationCommandResponse>
	{
        /// <summary>
        /// Gets the global highside configuration to be set.
        /// </summary>
        /// <value>The global highside configuration.</value>
        public required GlobalHighsideConfigurationDto Configuration { get; init; } 
    }
}
