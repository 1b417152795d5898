namespace Jalridex.Mddso.Api.Mediator.Packages.UpdatePackageLabel
{
    /// <summary>
    /// Response for updating package label
    /// </summary>
    public class UpdatePackageLabelCommandResponse : HandlerResponse
    {

    }
}
