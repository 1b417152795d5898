/*
 * WorkflowId is required but is set to an empty string on the store-failure and exception paths.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.CreateWorkflow;

public class CreateWorkflowCommandResponse : HandlerResponse
{
    public required string WorkflowId { get; init; }
}
