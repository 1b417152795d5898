using MediatR;
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.AddPackageLabel;

/// <summary>
/// Command request for adding or updating a label in a package.
/// </summary>
public class AddPackageLabelCommandRequest : IRequest<AddPackageLabelCommandResponse>
{
    /// <summary>
    /// Gets or sets the package ID.
    /// </summary>
    public required string PackageId { get; init; }

    /// <summary>
    /// Gets or sets the label to add or update.
    /// </summary>
    public required PackageLabel Label { get; init; }
}
