/*
 * Shared project command result; detaching storages fills Project, while deleting leaves it null.
 */
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    public class ProjectCommandResponse : HandlerResponse
    {
        public ProjectDto? Project { get; init; }
    }
}
