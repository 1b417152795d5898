/*
 * Resolves the workflow for event-triggered scan results. A real id is loaded and must exist and
 * not be deleted. A blank id or the default workflow id instead causes a temporary workflow to be
 * created through the mediator. Not-found, deleted and creation-failure outcomes come back as
 * failure results with a status and message, not as exceptions.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Mediator.Workflows.CreateTemporary;

namespace Jalridex.Mddso.Api.Helpers.Workflows;

/// <summary>
/// Resolves and validates workflow IDs for processing file/scan findings
/// event-triggered scan results.
/// </summary>
public sealed class WorkflowResolver : IWorkflowResolver
{
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IMediator _mediator;
    private readonly ILogger<WorkflowResolver> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowResolver"/> class.
    /// </summary>
    /// <param name="workflowRepository">Workflow data-access repository.</param>
    /// <param name="mediator">Mediator instance.</param>
    /// <param name="logger">Logger instance.</param>
    public WorkflowResolver(
        IWorkflowRepository workflowRepository,
        IMediator mediator,
        ILogger<WorkflowResolver> logger)
    {
        _workflowRepository = workflowRepository;
        _mediator = mediator;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<WorkflowResolutionResult> ResolveOrCreateTemporary(
        string? workflowId,
        CancellationToken cancellationToken)
    {
        // Null, whitespace and the default id all take the temporary-workflow path; any other id
        // is only validated, never created.
        if (!string.IsNullOrWhiteSpace(workflowId) &&
            workflowId != WorkflowConstants.DefaultWorkflowId)
        {
            return await ValidateExists(workflowId, cancellationToken);
        }

        _logger.LogDebug("WorkflowResolver: creating temporary workflow");

        CreateTemporaryWorkflowCommandResponse response =
            await _mediator.Send(new CreateTemporaryWorkflowCommandRequest(), cancellationToken);

        // A non-success result and a success without a workflow are both treated as creation
        // failure; the original workflowId, possibly null or the default, is kept for context.
        if (response.Result != Mediator.HandlerResponse.ResultType.Success || response.Workflow is null)
        {
            _logger.LogError("WorkflowResolver: error creating temporary workflow: {ResponseMessage}",
                response.ResponseMessage);
            return WorkflowResolutionResult.Failure(
                WorkflowResolutionStatus.TemporaryCreationFailed,
                workflowId,
                response.ResponseMessage);
        }

        return WorkflowResolutionResult.Resolved(response.Workflow);
    }

    /// <inheritdoc />
    public async Task<WorkflowResolutionResult> ValidateExists(string workflowId, CancellationToken cancellationToken)
    {
        // The null check comes before the Deleted check, so a missing record and a deleted one are
        // reported with distinct statuses.
        Workflow? workflow = await _workflowRepository.GetById(workflowId, cancellationToken);
        if (workflow is null)
        {
            string message = $"Workflow not found for ID: {workflowId}";
            _logger.LogError("WorkflowResolver: {Message}", message);
            return WorkflowResolutionResult.Failure(WorkflowResolutionStatus.NotFound, workflowId, message);
        }

        if (workflow.Deleted)
        {
            string message = $"Workflow with ID: {workflowId} was deleted";
            _logger.LogError("WorkflowResolver: {Message}", message);
            return WorkflowResolutionResult.Failure(WorkflowResolutionStatus.Deleted, workflowId, message);
        }

        return WorkflowResolutionResult.Resolved(workflow);
    }
}
