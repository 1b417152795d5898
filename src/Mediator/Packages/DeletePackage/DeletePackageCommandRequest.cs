using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackage;

/// <summary>
/// Command request for deleting a package by its ID.
/// </summary>
public class DeletePackageCommandRequest : IRequest<DeletePackageCommandResponse>
{
    /// <summary>
    /// Gets or sets the package ID to delete.
    /// </summary>
    public required string PackageId { get; init; }
}
