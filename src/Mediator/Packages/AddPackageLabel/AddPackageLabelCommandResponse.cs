using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Mediator.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.AddPackageLabel;

/// <summary>
/// Command response for adding or updating a label in a package.
/// </summary>
public class AddPackageLabelCommandResponse : HandlerResponse
{
    /// <summary>
    /// Gets or sets the label that was added or updated.
    /// </summary>
    public PackageLabel? Label { get; init; }
}
