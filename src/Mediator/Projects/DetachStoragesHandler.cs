/*
 * Detaches a set of storages from a project and returns the project as it should look afterwards.
 * The project is loaded before the detach call, and the returned DTO is built from that earlier
 * snapshot rather than re-read, with the detached ids removed in memory.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    public sealed class DetachStoragesHandler : IRequestHandler<DetachStoragesCommand, ProjectCommandResponse>
    {
        private readonly IProjectRepository _projectRepository;
        public DetachStoragesHandler(IProjectRepository repo) => _projectRepository = repo;

        public async Task<ProjectCommandResponse> Handle(DetachStoragesCommand request, CancellationToken cancellationToken)
        {
            var existing = await _projectRepository.GetById(request.ProjectId, cancellationToken);
            if (existing is null) return new() { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Project not found." };

            var updated = await _projectRepository.DetachStorages(request.ProjectId, request.StorageIds, cancellationToken);
            if (!updated) return new() { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Failed to detach storages." };

            // A null ProjectStorages navigation yields an empty sequence instead of a null
            // reference.
            var currentStorageIds = existing.ProjectStorages?.Select(ps => ps.StorageId) ?? Array.Empty<string>();
            // Except is a distinct set difference: current [a, b, c] minus requested [b, x] gives
            // [a, c], and ids absent from the project are ignored. This and the Select calls are
            // lazy and are evaluated when the DTO's sequences are enumerated.
            var remainingStorageIds = currentStorageIds.Except(request.StorageIds);

            var dto = new ProjectDto
            {
                Id = existing.Id,
                Name = existing.Name,
                WorkflowIds = existing.ProjectWorkflows?.Select(pw => pw.WorkflowId) ?? Array.Empty<string>(),
                StorageIds = remainingStorageIds
            };

            return new()
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
                Project = dto
            };
        }
    }
}
