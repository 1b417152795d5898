/*
 * MediatR request record carrying a workflow id, its update data and the caller's user info,
 * answered with UpdateWorkflowCommandResponse.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Workflow;

namespace Jalridex.Mddso.Api.Mediator.Workflows.UpdateWorkflow;

public record UpdateWorkflowCommandRequest : IRequest<UpdateWorkflowCommandResponse>
{
    /// <summary>
    /// Being required and init-only, all three properties must be set when the request is created.
    /// </summary>
    public required string WorkflowId { get; init; }
    public required UpdateWorkflowDto UpdateWorkflowDto { get; init; }
    public required UserInfo UserInfo { get; init; }
}
