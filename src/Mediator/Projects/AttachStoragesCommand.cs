/*
 * Immutable MediatR request carrying a project id and storage ids, answered with a
 * ProjectCommandResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.Projects;

using MediatR;

public sealed record AttachStoragesCommand(string ProjectId, IEnumerable<string> StorageIds) : IRequest<ProjectCommandResponse>;
