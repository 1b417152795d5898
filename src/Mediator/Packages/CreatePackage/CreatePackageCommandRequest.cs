using MediatR;
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.Packages.CreatePackage;

/// <summary>
/// Command request for creating a new package.
/// </summary>
public class CreatePackageCommandRequest : IRequest<CreatePackageCommandResponse>
{
    /// <summary>
    /// Gets or sets the package to create.
    /// </summary>
    public required Package Package { get; init; }
}
