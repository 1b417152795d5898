/*
 * Immutable MediatR request carrying a project id and workflow ids, answered with a
 * ProjectCommandResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.Projects;

using MediatR;

public sealed record AttachWorkflowsCommand(string ProjectId, IEnumerable<string> WorkflowIds) : IRequest<ProjectCommandResponse>;
