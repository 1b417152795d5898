using Jalridex.Mddso.Api.Dtos.Project;

using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    /// <summary>
    /// CreateProjectCommand.
    /// </summary>
    public sealed record CreateProjectCommand(CreateProjectDto Dto)
        : IRequest<ProjectCommandResponse>
    { }

    /// <summary>
    /// UpdateProjectCommand.
    /// </summary>
    public sealed record UpdateProjectCommand(string Id, UpdateProjectDto Dto)
        : IRequest<ProjectCommandResponse>
    { }

    /// <summary>
    /// Represents a command to delete a project.
    /// </summary>
    public sealed record DeleteProjectCommand(string Id)
        : IRequest<ProjectCommandResponse>
    { }
}
