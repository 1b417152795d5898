/*
 * Holds a workflow update request whose properties are all nullable and init-only, so any value
 * may be left out and none can change after construction.
 */
using System.Diagnostics.CodeAnalysis;

using Mddso.Common.Models;

using Jalridex.Mddso.Api.Dtos.Remediation;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed class UpdateWorkflowDto
{
    public string? Name { get; init; }
    public string? Description { get; init; }
    public string? ScanConfigurationId { get; init; }
    public BlockedFileDefinitionDto? BlockedFileDefinition { get; init; }
    /// <summary>
    /// Turned into the model through ToFileRemediations, which needs all three sections set.
    /// </summary>
    public FileRemediationsDto? FileRemediations { get; init; }
    public FileDiscoveryFilterConfiguration? FileDiscoveryFilterConfiguration { get; init; }
    public IEnumerable<RemediationDto>? Remediations { get; init; }
    /// <summary>
    /// Nullable, so an absent value stays distinct from false.
    /// </summary>
    public bool? CrossDomainTransfer { get; init; }
}
