using MediatR;
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.Packages.UpdatePackage
{
    /// <summary>
    /// Update package request
    /// </summary>
    public class UpdatePackageCommandRequest : IRequest<UpdatePackageCommandResponse>
    {
        /// <summary>
        /// Updated package
        /// </summary>
        public required Package Package { get; init; }
    }
}
