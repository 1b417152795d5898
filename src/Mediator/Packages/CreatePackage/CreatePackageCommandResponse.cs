using Jalridex.Mddso.Api.Mediator.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.CreatePackage;

/// <summary>
/// Command response for CreatePackageCommand.
/// </summary>
public class CreatePackageCommandResponse : HandlerResponse
{
}
