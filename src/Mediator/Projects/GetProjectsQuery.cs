/*
 * Parameterless MediatR request whose handler returns a sequence of project DTOs.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects;

public sealed record GetProjectsQuery() : IRequest<IEnumerable<ProjectDto>>;
