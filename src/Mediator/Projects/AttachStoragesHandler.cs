/*
 * Handles the command that links storages to an existing project. It loads the project, checks
 * every requested storage id through the event bus for the caller's tenant, and asks the
 * repository to attach them. It then replies with a project view built from the loaded project
 * plus the requested ids, and each failing step returns early with its own result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;

namespace Jalridex.Mddso.Api.Mediator.Projects;

public sealed class AttachStoragesHandler : IRequestHandler<AttachStoragesCommand, ProjectCommandResponse>
{
    private readonly IProjectRepository _repo;
    private readonly EventBus.IEventBusService _eventBusService;
    /// <summary>
    /// The event bus service and tenant provider are used only to pass to the storage id check.
    /// </summary>
    private readonly jalridex.mdss.eventbus.common.IEventBusTenantProvider _tenantProvider;
    public AttachStoragesHandler(IProjectRepository repo, EventBus.IEventBusService eventBusService, jalridex.mdss.eventbus.common.IEventBusTenantProvider tenantProvider) =>
        (_repo, _eventBusService, _tenantProvider) = (repo, eventBusService, tenantProvider);

    public async Task<ProjectCommandResponse> Handle(AttachStoragesCommand request, CancellationToken cancellationToken)
    {
        var project = await _repo.GetById(request.ProjectId, cancellationToken);
        if (project is null)
            return new() { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Project not found." };

        // This check runs before the attach, so one unknown id rejects the whole request and the
        // repository is never written.
        var invalidStorages = await ProjectMembershipValidator.FindInvalidStorageIds(_eventBusService, _tenantProvider, request.StorageIds, cancellationToken);
        if (invalidStorages.Count > 0)
            return ProjectMembershipValidator.UnknownStoragesResponse(invalidStorages);

        var ok = await _repo.AttachStorages(request.ProjectId, request.StorageIds, cancellationToken);
        if (!ok)
            return new() { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "Failed to attach storages." };

        // The project was loaded before the attach, so the new list is derived here rather than
        // re-read. Union keeps the current ids first, then adds requested ones not yet present:
        // current a,b with request b,c gives a,b,c.
        var currentStorageIds = project.ProjectStorages?.Select(ps => ps.StorageId) ?? Array.Empty<string>();
        var updatedStorageIds = currentStorageIds.Union(request.StorageIds).Distinct();

        var dto = new ProjectDto
        {
            Id = project.Id,
            Name = project.Name,
            StorageIds = updatedStorageIds,
            WorkflowIds = project.ProjectWorkflows?.Select(pw => pw.WorkflowId) ?? Array.Empty<string>()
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
