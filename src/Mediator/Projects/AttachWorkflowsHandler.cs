/*
 * Handles the command that links workflows to an existing project. It loads the project, confirms
 * each requested workflow id against the workflow repository and attaches them. It replies with a
 * project view whose workflow list merges old and new ids, while storage ids are copied unchanged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects;

public sealed class AttachWorkflowsHandler : IRequestHandler<AttachWorkflowsCommand, ProjectCommandResponse>
{
    private readonly IProjectRepository _repo;
    private readonly IWorkflowRepository _workflowRepo;
    public AttachWorkflowsHandler(IProjectRepository repo, IWorkflowRepository workflowRepo) => (_repo, _workflowRepo) = (repo, workflowRepo);

    public async Task<ProjectCommandResponse> Handle(AttachWorkflowsCommand request, CancellationToken cancellationToken)
    {
        var project = await _repo.GetById(request.ProjectId, cancellationToken);
        if (project is null)
            return new() { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Project not found." };

        // Validation comes before the write, so any unknown id returns the validator's response
        // and nothing is attached.
        var invalidWorkflows = await ProjectMembershipValidator.FindInvalidWorkflowIds(_workflowRepo, request.WorkflowIds, cancellationToken);
        if (invalidWorkflows.Count > 0)
            return ProjectMembershipValidator.UnknownWorkflowsResponse(invalidWorkflows);

        var ok = await _repo.AttachWorkflows(request.ProjectId, request.WorkflowIds, cancellationToken);
        // A false result from the repository becomes an Error response. The not-found case above
        // shares the same response key and differs only in result type and message.
        if (!ok)
            return new() { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Failed to attach workflows." };

        // This list is built from the project as loaded before the attach: current w1 with request
        // w1,w2 yields w1,w2, keeping existing order and appending new ids.
        var currentWorkflowIds = project.ProjectWorkflows?.Select(pw => pw.WorkflowId) ?? Array.Empty<string>();
        var updatedWorkflowIds = currentWorkflowIds.Union(request.WorkflowIds).Distinct();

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
