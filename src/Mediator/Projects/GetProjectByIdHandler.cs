/*
 * Looks up one project by id and maps it to a DTO. It returns null rather than a status response
 * when the repository finds nothing, so the caller decides how to report absence.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    public sealed class GetProjectByIdHandler : IRequestHandler<GetProjectByIdQuery, ProjectDto?>
    {
        private readonly IProjectRepository _projectRepository;
        public GetProjectByIdHandler(IProjectRepository repo) => _projectRepository = repo;

        public async Task<ProjectDto?> Handle(GetProjectByIdQuery request, CancellationToken cancellationToken)
        {
            var entity = await _projectRepository.GetById(request.Id, cancellationToken);
            return entity is null ? null : ProjectMapper.ToDto(entity);
        }
    }
}
