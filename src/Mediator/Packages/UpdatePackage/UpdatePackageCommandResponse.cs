/*
 * Update result that adds nothing to the inherited HandlerResponse fields.
 */
namespace Jalridex.Mddso.Api.Mediator.Packages.UpdatePackage
{
    public class UpdatePackageCommandResponse : HandlerResponse
    {
    }
}
