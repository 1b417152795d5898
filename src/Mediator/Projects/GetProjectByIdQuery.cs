using Jalridex.Mddso.Api.Dtos.Project;

using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    /// <summary>
    /// Represents a query to get project by id.
    /// </summary>
    public sealed record GetProjectByIdQuery(string Id)
        : IRequest<ProjectDto>
    { }
}
