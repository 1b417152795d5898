using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackageLabel;

/// <summary>
/// Command request for deleting a custom label from a package.
/// System-defined labels cannot be deleted.
/// </summary>
public class DeletePackageLabelCommandRequest : IRequest<DeletePackageLabelCommandResponse>
{
    /// <summary>
    /// Gets or sets the package ID.
    /// </summary>
    public required string PackageId { get; init; }

    /// <summary>
    /// Gets or sets the label key to delete.
    /// </summary>
    public required string LabelKey { get; init; }
}
