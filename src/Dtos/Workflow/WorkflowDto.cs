using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Workflow
{
    /// <summary>
    /// The workflow data transfer data object.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public sealed record WorkflowDto
    {
        /// <summary>
        /// Gets the workflow ID.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Gets the workflow name.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Gets the workflow description.
        /// </summary>
        public required string Description { get; init; }

        /// <summary>
        /// Gets the user ID.
        /// </summary>
        public required string UserId { get; init; }

        /// <summary>
        /// Gets the scan configuration ID.
        /// </summary>
        public required string ScanConfigurationId { get; init; }

        /// <summary>
        /// Gets a value indicating whether the workflow is deleted.
        /// </summary>
        public required bool Deleted { get; init; }

        /// <summary>
        /// Gets the blocked file definition.
        /// </summary>
        public required BlockedFileDefinitionDto BlockedFileDefinition { get; init; }

        /// <summary>
        /// Gets the file remediation settings.
        /// </summary>
        public required FileRemediationsDto FileRemediations { get; init; }

        /// <summary>
        /// Gets the file discovery filter configuration.
        /// </summary>
        public FileDiscoveryFilterConfiguration? FileDiscoveryFilterConfiguration { get; init; }

        /// <summary>
        /// Gets advanced remediation configurations.
        /// </summary>
        public IEnumerable<RemediationDto>? Remediations { get; init; }

        /// <summary>
        /// Gets a value indicating whether CDT is enabled.
        /// </summary>
        public required bool CrossDomainTransfer { get; init; }

        /// <summary>
        /// Gets the security value. Unlike most members this one is not required, so it is null
        /// whenever an initializer or payload leaves it out, and no range is checked here.
        /// </summary>
        public int? Security { get; init; }

        /// <summary>
        /// Gets the scan pool. Like Security it is optional, so a workflow created without it holds
        /// null and readers must handle null.
        /// </summary>
        public string? ScanPool { get; init; }
    }
}
