/*
 * Converts a workflow entity into its DTO by copying simple fields directly and passing
 * remediations, the blocked file definition and file remediations to their own mappers.
 */
using Jalridex.Mddso.Api.Dtos.Remediation;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

/// <summary>
/// Extension Methods to make mapping to Dtos
/// </summary>
public static class AutoMapperLazy
{
    /// <summary>
    /// Throws InvalidOperationException when the entity's Id is null. Remediations stays null when
    /// the source is null; otherwise it is a deferred Select, so each enumeration runs
    /// ToRemediationDto again.
    /// </summary>
    public static WorkflowDto ToWorkflowDto(this global::Mddso.Common.Data.Entities.Workflow workflow) => 
        new WorkflowDto()
        {
            Id = workflow.Id ?? throw new InvalidOperationException(),
            Description = workflow.Description,
            Name = workflow.Name,
            ScanConfigurationId = workflow.ScanConfigurationId,
            Remediations = workflow.Remediations?.Select(dto => dto.ToRemediationDto()),
            UserId = workflow.UserId,
            Deleted = workflow.Deleted,
            BlockedFileDefinition = BlockedFileDefinitionMapper.ToBlockedFileDefinitionDto(workflow.BlockedFileDefinition),
            CrossDomainTransfer = workflow.CrossDomainTransfer,
            FileRemediations = FileRemediationsMapper.ToFileRemediationsDto(workflow.FileRemediations),
            FileDiscoveryFilterConfiguration = workflow.FileDiscoveryFilterConfiguration
        };
}
