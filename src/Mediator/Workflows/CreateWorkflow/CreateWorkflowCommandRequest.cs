/*
 * MediatR request pairing a workflow to add with the caller's user info; both properties must be
 * set at creation.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Workflows.CreateWorkflow;

public record CreateWorkflowCommandRequest : IRequest<CreateWorkflowCommandResponse>
{
    public required Dtos.Workflow.AddWorkflowDto AddWorkflowDto { get; init; }

    public required jalridex.mdss.eventbus.common.UserInfo UserInfo { get; init; }
}
