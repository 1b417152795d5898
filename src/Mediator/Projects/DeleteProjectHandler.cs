/*
 * Deletes a project by id after confirming it exists. A missing project maps to NotFound, and a
 * false result from the repository's Delete maps to Error.
 */
using MediatR;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Projects
{
    public sealed class DeleteProjectHandler : IRequestHandler<DeleteProjectCommand, ProjectCommandResponse>
    {
        private readonly IProjectRepository _projectRepository;
        public DeleteProjectHandler(IProjectRepository repo) => _projectRepository = repo;

        public async Task<ProjectCommandResponse> Handle(DeleteProjectCommand request, CancellationToken cancellationToken)
        {
            var existing = await _projectRepository.GetById(request.Id, cancellationToken);
            // NotFound still uses the generic error ResponseKey, so only the Result value tells it
            // apart from a failed delete.
            if (existing is null) return new() { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Project not found." };

            // No try/catch surrounds these calls, so repository exceptions propagate to the
            // caller.
            var deleted = await _projectRepository.Delete(request.Id, cancellationToken);
            if (!deleted) return new() { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Failed to delete project." };

            return new()
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
    }
}
