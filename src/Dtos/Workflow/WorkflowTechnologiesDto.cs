using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jalridex.Mddso.Api.Dtos.Workflow
{
    /// <summary>
    /// The workflow technologies data transfer object.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public sealed record WorkflowTechnologiesDto
    {
        /// <summary>
        /// Gets the SBOM status.
        /// </summary>
        public required TechnologyStatusDto Sbom { get; init; }

        /// <summary>
        /// Gets the MetaScan status.
        /// </summary>
        public required TechnologyStatusDto MetaScan { get; init; }

        /// <summary>
        /// Gets the DLP status.
        /// </summary>
        public required TechnologyStatusDto Dlp { get; init; }

        /// <summary>
        /// Gets the number of enabled technologies count.
        /// </summary>
        public int EnabledCount => new[] { Sbom, MetaScan, Dlp }.Count(moduleStatus => moduleStatus == TechnologyStatusDto.Enabled);
    }
}
