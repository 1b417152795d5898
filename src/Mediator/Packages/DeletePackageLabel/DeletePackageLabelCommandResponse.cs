using Jalridex.Mddso.Api.Mediator.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackageLabel;

/// <summary>
/// Command response for DeletePackageLabelCommand.
/// </summary>
public class DeletePackageLabelCommandResponse : HandlerResponse
{
}
