/*
 * Workflow is set only on success and stays null on the Error path.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.CreateTemporary;

using global::Mddso.Common.Data.Entities;

public class CreateTemporaryWorkflowCommandResponse : HandlerResponse
{
    public Workflow? Workflow { get; init; }
}
