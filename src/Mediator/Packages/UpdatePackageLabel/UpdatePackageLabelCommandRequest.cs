using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.UpdatePackageLabel
{
    /// <summary>
    /// Update package label request
    /// </summary>
    public class UpdatePackageLabelCommandRequest : IRequest<UpdatePackageLabelCommandResponse>
    {
        /// <summary>
        /// Package ID
        /// </summary>
        public required string PackageId { get; init; }

        /// <summary>
        /// Label key
        /// </summary>
        public required string LabelKey { get; init; }

        /// <summary>
        /// New label value
        /// </summary>
        public required string NewValue { get; init; }

        /// <summary>
        /// New label value type (optional, will use configured type if not provided)
        /// </summary>
        public string? NewValueType { get; init; }
    }
}
