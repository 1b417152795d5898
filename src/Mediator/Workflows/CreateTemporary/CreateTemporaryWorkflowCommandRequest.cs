/*
 * Carries no data, so the handler chooses the scan configuration by itself.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.CreateTemporary;

using MediatR;

public class CreateTemporaryWorkflowCommandRequest : IRequest<CreateTemporaryWorkflowCommandResponse>
{
}
