/*
 * Asks which technologies are enabled for the scan instance behind the workflow with this id.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.GetWorkflowTechnologies;

using MediatR;

public class GetWorkflowTechnologiesQuery : IRequest<GetWorkflowTechnologiesQueryResponse>
{
    public required string WorkflowId { get; init; }
}
