/*
 * Creates a project after checking that every requested workflow and storage exists, then links
 * those ids to the new project. Workflow ids are checked through the workflow repository and
 * storage ids through a request-reply query on the event bus, both by the static validator. The
 * handler runs in a fixed order: validate workflows, validate storages, insert the project, attach
 * workflows, attach storages. It stops at the first failing step and returns an error response. On
 * success it returns a response built from the request's own ids.
 */
using MediatR;
using MongoDB.Bson;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Project;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Projects;

/// <summary>
/// Shared helpers that report which requested ids cannot be linked, and that build the matching
/// error responses.
/// </summary>
internal static class ProjectMembershipValidator
{
    /// <summary>
    /// Checks each id one at a time and collects every id for which ExistsInDb returns false,
    /// keeping the input order. Duplicates are checked and reported again. Returns an empty list
    /// when all ids pass or the input is empty.
    /// </summary>
    public static async Task<List<string>> FindInvalidWorkflowIds(
        IWorkflowRepository workflowRepo,
        IEnumerable<string> workflowIds,
        CancellationToken cancellationToken)
    {
        var invalid = new List<string>();
        foreach (var workflowId in workflowIds)
        {
            var exists = await workflowRepo.ExistsInDb(workflowId, cancellationToken);
            if (!exists)
            {
                invalid.Add(workflowId);
            }
        }

        return invalid;
    }

    /// <summary>
    /// Sends one request-reply query over the event bus per storage id, awaiting each one before
    /// the next, so the total time grows with the number of ids. The query carries the current
    /// tenant id.
    /// </summary>
    public static async Task<List<string>> FindInvalidStorageIds(
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        IEnumerable<string> storageIds,
        CancellationToken cancellationToken)
    {
        var invalid = new List<string>();
        foreach (var storageId in storageIds)
        {
            // The request record is serialized to a JsonElement and then wrapped as a JsonObject,
            // because the message's Content field takes a JSON node.
            var content = System.Text.Json.JsonSerializer.SerializeToElement(
                new global::Mddso.Common.Models.GetStorageByIdRequest(storageId));
            var dbQuery = new global::Mddso.Common.Events.StorageDbQueryMessage
            {
                TenantId = tenantProvider.TenantId,
                DbQueryType = global::Mddso.Common.Events.DbQueryType.GetStorageById,
                Content = System.Text.Json.Nodes.JsonObject.Create(content)
            };

            var response = await eventBusService
                .PublishRpc<global::Mddso.Common.Events.StorageDbQueryMessage, global::Mddso.Common.RpcResponses.StorageDbQueryRpcResponse>(
                    dbQuery, cancellationToken);

            // An id is reported as missing either when the reply is not Success or when it is
            // Success but has no content.
            if (response.Result != jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success || response.Content == null)
            {
                invalid.Add(storageId);
            }
        }

        return invalid;
    }

    /// <summary>
    /// Joins the ids with ", ", so ids "a" and "b" give the message ending "a, b".
    /// </summary>
    public static ProjectCommandResponse UnknownWorkflowsResponse(IEnumerable<string> invalidWorkflowIds) =>
        new()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "Workflow(s) not attachable (unknown or default): " + string.Join(", ", invalidWorkflowIds)
        };

    public static ProjectCommandResponse UnknownStoragesResponse(IEnumerable<string> invalidStorageIds) =>
        new()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "Storage(s) not found: " + string.Join(", ", invalidStorageIds)
        };
}

public sealed class CreateProjectHandler : IRequestHandler<CreateProjectCommand, ProjectCommandResponse>
{
    private readonly IProjectRepository _repository;
    private readonly IWorkflowRepository _workflowRepo;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;

    public CreateProjectHandler(
        IProjectRepository repository,
        IWorkflowRepository workflowRepo,
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider)
    {
        _repository = repository;
        _workflowRepo = workflowRepo;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Workflows are validated before storages, so when both lists contain bad ids only the
    /// workflow ids are reported. A null or empty list skips both its check and its attach step.
    /// </summary>
    public async Task<ProjectCommandResponse> Handle(CreateProjectCommand request, CancellationToken cancellationToken)
    {
        var dto = request.Dto;

        if (dto.WorkflowIds?.Any() == true)
        {
            var invalidWorkflows = await ProjectMembershipValidator.FindInvalidWorkflowIds(
                _workflowRepo, dto.WorkflowIds, cancellationToken);
            if (invalidWorkflows.Count > 0)
            {
                return ProjectMembershipValidator.UnknownWorkflowsResponse(invalidWorkflows);
            }
        }

        if (dto.StorageIds?.Any() == true)
        {
            var invalidStorages = await ProjectMembershipValidator.FindInvalidStorageIds(
                _eventBusService, _tenantProvider, dto.StorageIds, cancellationToken);
            if (invalidStorages.Count > 0)
            {
                return ProjectMembershipValidator.UnknownStoragesResponse(invalidStorages);
            }
        }

        // The id is generated here rather than by the store, so it is known before the attach
        // calls that need it. The two UtcNow reads are separate calls and can differ slightly.
        var project = new Project
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Name = dto.Name,
            CreatedAt = DateTime.UtcNow,
            LastUpdated = DateTime.UtcNow
        };

        var result = await _repository.Create(project, cancellationToken);
        if (!result)
        {
            return new ProjectCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Failed to create project."
            };
        }

        // A failed attach leaves the created project in place and returns an error response.
        if (dto.WorkflowIds?.Any() == true)
        {
            if (!await _repository.AttachWorkflows(project.Id, dto.WorkflowIds, cancellationToken))
            {
                return new ProjectCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "Failed to attach workflows to project."
                };
            }
        }

        // This runs only after workflows were attached, so if this step fails the workflow links
        // remain.
        if (dto.StorageIds?.Any() == true)
        {
            if (!await _repository.AttachStorages(project.Id, dto.StorageIds, cancellationToken))
            {
                return new ProjectCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "Failed to attach storages to project."
                };
            }
        }

        // The returned ids are the ones from the request, not read back from the repository. A
        // null list becomes an empty array.
        var created = new ProjectDto
        {
            Id = project.Id,
            Name = project.Name,
            WorkflowIds = dto.WorkflowIds ?? Array.Empty<string>(),
            StorageIds = dto.StorageIds ?? Array.Empty<string>()
        };

        return new ProjectCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Project = created
        };
    }
}
