/*
 * Applies a partial update to a stored workflow. The handler loads the workflow by ID, overlays
 * the request DTO's non-null fields through a dedicated Mapster configuration, validates the
 * merged result, and only then writes it back. Every outcome, including a missing workflow, a
 * validation failure, a failed write or a thrown exception, comes back as a response with Result
 * set to Error or Success and a message. The mapping configuration is built once in a static field
 * and shared by every request.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mapster;
using Jalridex.Mddso.Api.Dtos.Workflow;
using Jalridex.Mddso.Api.Validators;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using System.Linq;

namespace Jalridex.Mddso.Api.Mediator.Workflows.UpdateWorkflow;

/// <summary>
/// Adds no members to HandlerResponse; it gives MediatR a distinct response type for this request.
/// </summary>
public class UpdateWorkflowCommandResponse : HandlerResponse;

public class UpdateWorkflowCommandHandler(
    IWorkflowRepository workflowRepository,
    IWorkflowValidator workflowValidator,
    ILogger<UpdateWorkflowCommandHandler> logger)
    : IRequestHandler<UpdateWorkflowCommandRequest, UpdateWorkflowCommandResponse>
{
    /// <summary>
    /// Any exception from the repository, the validator or the mapping, cancellation included, is
    /// logged with the workflow ID and turned into an Error response with a generic message.
    /// </summary>
    public async Task<UpdateWorkflowCommandResponse> Handle(UpdateWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            return await UpdateWorkflow(request, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to update workflow {WorkflowId}", request.WorkflowId);
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "An error occurred while updating the workflow."
            };
        }
    }

    private async Task<UpdateWorkflowCommandResponse> UpdateWorkflow(UpdateWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        var id = request.WorkflowId;
        var dto = request.UpdateWorkflowDto;

        // A missing workflow ends the update here, before any mapping or validation, with Result
        // set to Error.
        var originalWorkflow = await workflowRepository.GetById(id, cancellationToken);
        if (originalWorkflow is null)
        {
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to update workflow. The specified workflow ID does not exist."
            };
        }

        // Fields left null in the DTO keep the stored workflow's values, because the configuration
        // ignores null sources and applies each converted collection and CrossDomainTransfer only
        // when its DTO value is non-null.
        var updatedWorkflow = dto.Adapt(originalWorkflow, UpdateWorkflowMappingConfig.Instance);

        // Validation runs on the merged workflow rather than the DTO alone, so the rules also see
        // stored values for omitted fields; on failure nothing is written.
        var (isValid, validationError) = await workflowValidator.ValidateWorkflow(updatedWorkflow, cancellationToken);

        if (!isValid)
        {
            var responseMessage = "Unable to validate workflow: " + validationError;
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = responseMessage
            };
        }

        // A null ScanConfigurationId in the DTO requests no change and logs nothing; the
        // comparison is ordinal, so it is case-sensitive.
        if (dto.ScanConfigurationId is not null
            && !string.Equals(dto.ScanConfigurationId, originalWorkflow.ScanConfigurationId, StringComparison.Ordinal))
        {
            // Intentional: we allow re-pointing a workflow at a different
            // configuration (operator override). Historical ScanWorkflowSnapshot
            // rows keep their original snapshot — they're not updated. Logging the
            // change so ops can correlate "why did this running scan now use a
            // different config" against the workflow update event.
            logger.LogWarning(
                "Workflow {WorkflowId} ScanConfigurationId is being changed from {OldId} to {NewId}. This is supported but historical ScanWorkflowSnapshot rows will not be updated; prefer creating a new workflow.",
                id, originalWorkflow.ScanConfigurationId, dto.ScanConfigurationId);
        }

        // The write happens only after validation passes; a false result from the repository
        // becomes an Error response.
        var isUpdated = await workflowRepository.UpdateById(id, updatedWorkflow, cancellationToken);

        if (!isUpdated)
        {
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to update workflow."
            };
        }

        return new UpdateWorkflowCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Workflow updated successfully."
        };
    }
}

internal static class UpdateWorkflowMappingConfig
{
    /// <summary>
    /// Built when the class is first used, then shared by all requests.
    /// </summary>
    public static readonly TypeAdapterConfig Instance = BuildConfig();

    private static TypeAdapterConfig BuildConfig()
    {
        // A private instance rather than Mapster's global settings, so these rules apply only
        // here; Remediation values are passed through by reference, not copied.
        var cfg = new TypeAdapterConfig();

        // Remediation maps onto itself
        cfg.NewConfig<Remediation, Remediation>()
           .MapWith(src => src);

        // Configure Workflow mapping with IgnoreNullValues
        cfg.NewConfig<UpdateWorkflowDto, Workflow>()
           .IgnoreNullValues(true)
           // Preserve Workflow.BlockedFileDefinition when omitted/null.
           .Map(dest => dest.BlockedFileDefinition,
                src => src.BlockedFileDefinition.ToBlockedFileDefinition(),
                src => src.BlockedFileDefinition != null)
           // Preserve Workflow.FileRemediations when omitted/null.
           .Map(dest => dest.FileRemediations,
                src => src.FileRemediations.ToFileRemediations(),
                src => src.FileRemediations != null)
           // Preserve Workflow.Remediations when omitted/null.
           .Map(dest => dest.Remediations,
                src => src.Remediations.Select(r => r.ToRemediation()).ToList(),
                src => src.Remediations != null)
           // Preserve Workflow.CrossDomainTransfer when omitted/null.
           // Without this guard, partial PATCH-style updates that don't include
           // the field would silently overwrite the existing value.
           .Map(dest => dest.CrossDomainTransfer,
                src => src.CrossDomainTransfer!.Value,
                src => src.CrossDomainTransfer != null);

        // failFast compiles every registered mapping now, so a bad rule throws during static
        // initialization, which Handle's catch turns into an Error response.
        cfg.Compile(failFast: true);
        return cfg;
    }
}
