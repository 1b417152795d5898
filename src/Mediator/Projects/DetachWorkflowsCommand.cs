/*
 * Immutable MediatR request with the same shape as the attach-workflows request: project id,
 * workflow ids, ProjectCommandResponse reply.
 */
namespace Jalridex.Mddso.Api.Mediator.Projects;

using MediatR;

public sealed record DetachWorkflowsCommand(string ProjectId, IEnumerable<string> WorkflowIds) : IRequest<ProjectCommandResponse>;
