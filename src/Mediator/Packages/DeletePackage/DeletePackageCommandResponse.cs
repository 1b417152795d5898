using Jalridex.Mddso.Api.Mediator.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackage;

/// <summary>
/// Command response for DeletePackageCommand.
/// </summary>
public class DeletePackageCommandResponse : HandlerResponse
{
}
