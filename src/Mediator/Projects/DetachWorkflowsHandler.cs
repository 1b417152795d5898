/*
 * Handles the command that removes workflows from an existing project. It loads the project, asks
 * the repository to detach the given ids, and replies with a project view whose workflow list is
 * the loaded list minus those ids. Unlike attaching, the requested ids are not checked for
 * existence first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects;

public sealed class DetachWorkflowsHandler : IRequestHandler<DetachWorkflowsCommand, ProjectCommandResponse>
{
    private readonly IProjectRepository _repo;
    public DetachWorkflowsHandler(IProjectRepository repo) => _repo = repo;

    public async Task<ProjectCommandResponse> Handle(DetachWorkflowsCommand request, CancellationToken cancellationToken)
    {
        var project = await _repo.GetById(request.ProjectId, cancellationToken);
        if (project is null)
            return new() { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Project not found." };

        var ok = await _repo.DetachWorkflows(request.ProjectId, request.WorkflowIds, cancellationToken);
        if (!ok)
            return new() { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Failed to detach workflows." };

        var currentWorkflowIds = project.ProjectWorkflows?.Select(pw => pw.WorkflowId) ?? Array.Empty<string>();
        // Except drops every requested id and also collapses duplicates in the current list.
        // Current w1,w2,w3 with request w2,w9 gives w1,w3, so an id the project never had does not
        // change the returned list.
        var updatedWorkflowIds = currentWorkflowIds.Except(request.WorkflowIds);

        var dto = new ProjectDto
        {
            Id = project.Id,
            Name = project.Name,
            WorkflowIds = updatedWorkflowIds,
            StorageIds = project.ProjectStorages?.Select(ps => ps.StorageId) ?? Array.Empty<string>()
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
