/*
 * Builds a new Workflow entity from an AddWorkflowDto. The identifier and owning user come from
 * the caller rather than the DTO, and the workflow always starts as not deleted.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

public static class AddWorkflowDtoExtensions
{
    public static global::Mddso.Common.Data.Entities.Workflow ToWorkflow(this AddWorkflowDto dto, string id, string userId)
    {
        return new global::Mddso.Common.Data.Entities.Workflow
        {
            Id = id,
            Name = dto.Name,
            Description = dto.Description,
            UserId = userId,
            ScanConfigurationId = dto.ScanConfigurationId,
            Remediations = dto.Remediations?.Select(r => r.ToRemediation()) ?? [],
            Deleted = false,
            FileDiscoveryFilterConfiguration = dto.FileDiscoveryFilterConfiguration,
            CrossDomainTransfer = dto.CrossDomainTransfer ?? false,
            BlockedFileDefinition = dto.BlockedFileDefinition.ToBlockedFileDefinition(),
            FileRemediations = FileRemediationsMapper.ToFileRemediations(dto.FileRemediations)
        };
    }
}
