/*
 * Maps each project returned by the repository's GetAll to a DTO. The Select is deferred, so
 * mapping runs only when the caller enumerates the result.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    public sealed class GetProjectsHandler : IRequestHandler<GetProjectsQuery, IEnumerable<ProjectDto>>
    {
        private readonly IProjectRepository _repo;
        public GetProjectsHandler(IProjectRepository repo) => _repo = repo;

        public async Task<IEnumerable<ProjectDto>> Handle(GetProjectsQuery request, CancellationToken cancellationToken)
        {
            var projects = await _repo.GetAll(cancellationToken);
            return projects.Select(p => ProjectMapper.ToDto(p));
        }
    }
}
