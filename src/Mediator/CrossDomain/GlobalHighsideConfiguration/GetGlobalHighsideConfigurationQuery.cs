using MediatR;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Provides a method to get the global highside configuration.
    /// </summary>
	public class GetGlobalHighsideConfigurationQuery : IRequest<GetGlobalHighsideConfigurationQueryResponse>
	{
    }
}
