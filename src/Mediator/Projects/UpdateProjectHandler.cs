/*
 * Updates a project's name and its last-update time, and keeps its creation time and id. Returns
 * NotFound when the id has no stored project, and Error when the repository reports that the
 * update failed.
 */
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects;

public sealed class UpdateProjectHandler : IRequestHandler<UpdateProjectCommand, ProjectCommandResponse>
{
    private readonly IProjectRepository _repo;

    public UpdateProjectHandler(IProjectRepository repo)
    {
        _repo = repo;
    }

    public async Task<ProjectCommandResponse> Handle(UpdateProjectCommand request, CancellationToken cancellationToken)
    {
        var existing = await _repo.GetById(request.Id, cancellationToken);
        if (existing is null)
        {
            return new ProjectCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Project not found."
            };
        }

        var dto = request.Dto;

        // A null Name in the DTO keeps the stored name. An empty string is not null, so it
        // replaces the stored name.
        var updateEntity = new Project
        {
            Id = existing.Id,
            Name = dto.Name ?? existing.Name,
            CreatedAt = existing.CreatedAt,
            LastUpdated = DateTime.UtcNow
        };

        var result = await _repo.Update(existing.Id, updateEntity, cancellationToken);
        if (!result)
        {
            return new ProjectCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Failed to update project."
            };
        }

        // Workflow and storage ids come from the entity loaded before the update, not from
        // updateEntity. Select is deferred, so these ids are read from those collections when the
        // DTO is enumerated. A null collection gives an empty array.
        var updatedProject = new ProjectDto
        {
            Id = existing.Id,
            Name = dto.Name ?? existing.Name,
            WorkflowIds = existing.ProjectWorkflows?.Select(pw => pw.WorkflowId) ?? Array.Empty<string>(),
            StorageIds = existing.ProjectStorages?.Select(ps => ps.StorageId) ?? Array.Empty<string>()
        };

        return new ProjectCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Project = updatedProject
        };
    }
}
