/*
 * Immutable MediatR request with the same shape as the attach-storages request: project id,
 * storage ids, ProjectCommandResponse reply.
 */
namespace Jalridex.Mddso.Api.Mediator.Projects;

using MediatR;

public sealed record DetachStoragesCommand(string ProjectId, IEnumerable<string> StorageIds) : IRequest<ProjectCommandResponse>;
