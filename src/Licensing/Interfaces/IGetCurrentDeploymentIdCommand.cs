using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Interfaces;

/// <summary>
/// Reads the deployment id of this installation from the licence service.
/// </summary>
public interface IGetCurrentDeploymentIdCommand : ICommand<GetCurrentDeploymentIdResultDto>
{
}
