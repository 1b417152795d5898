using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Asp.Versioning;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;

using Jalridex.Mddso.Api.Dtos.Workflow;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Workflows.CreateWorkflow;
using Jalridex.Mddso.Api.Mediator.Workflows.GetWorkflowTechnologies;
using Jalridex.Mddso.Api.Mediator.Workflows.UpdateWorkflow;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Services.Interfaces;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Endpoint for managing workflow data.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = AuthorizationConstants.Policy.HasAdministrativePrivileges)]
[Tags(Constants.Workflow.Tags.ManageWorkflows)]
public class WorkflowsController : ControllerBase
{
    private readonly ILogger<WorkflowsController> logger;
    private readonly IWorkflowRepository workflowRepository;
    private readonly IMediator mediator;
    private readonly IScanAdvancedRepository scanAdvancedRepository;
    private readonly IWorkflowDtoBuilder workflowDtoBuilder;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger"><inheritdoc cref="ILogger" path="/summary"/></param>
    /// <param name="workflowRepository"><inheritdoc cref="IWorkflowRepository" path="/summary"/></param>
    /// <param name="mediator"><inheritdoc cref="IMediator" path="/summary"/></param>
    /// <param name="scanAdvancedRepository"><inheritdoc cref="IScanAdvancedRepository" path="/summary"/></param>
    /// <param name="workflowDtoBuilder"><inheritdoc cref="IWorkflowDtoBuilder" path="/summary"/></param>
    public WorkflowsController(
        ILogger<WorkflowsController> logger,
        IWorkflowRepository workflowRepository,
        IMediator mediator,
        IScanAdvancedRepository scanAdvancedRepository,
        IWorkflowDtoBuilder workflowDtoBuilder
    )
    {
        this.logger = logger;
        this.workflowRepository = workflowRepository;
        this.mediator = mediator;
        this.scanAdvancedRepository = scanAdvancedRepository;
        this.workflowDtoBuilder = workflowDtoBuilder;
    }

    /// <summary>
    /// Create a workflow.
    /// </summary>
    /// <param name="addWorkflowDto"><inheritdoc cref="AddWorkflowDto" path="/summary"/></param>
    /// <param name="cancellationToken"><inheritdoc cref="CancellationToken" path="/summary"/></param>
    /// <response code="200">Workflow is successfully created</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    [HttpPost]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Create a workflow")]
    [Authorize(Policy = AuthorizationConstants.Policy.HasActiveLicense)]
    public async Task<ActionResult<RpcResponse>> Add(
        [FromBody][Required] AddWorkflowDto addWorkflowDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // User info is taken from the authenticated principal and attached to the command, so the
        // handler knows who created the workflow.
        var userInfo = this.GetUserInfo();

        var response = await mediator.Send(new CreateWorkflowCommandRequest
        {
            AddWorkflowDto = addWorkflowDto,
            UserInfo = userInfo
        }, cancellationToken);

        // The shared extension maps the handler's result type to the HTTP status code, so the
        // status codes listed above depend on that mapping.
        return this.ReturnStatusCodesForHandlerResponse(response);
    }

    /// <summary>
    /// Partially update a workflow.
    /// </summary>
    /// <param name="id">The workflow ID.</param>
    /// <param name="updateWorkflowDto"><inheritdoc cref="UpdateWorkflowDto" path="/summary"/></param>
    /// <param name="cancellationToken"><inheritdoc cref="CancellationToken" path="/summary"/></param>
    /// <response code="200">Workflow is successfully updated</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    [HttpPatch("{id}")]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Partially update a workflow")]
    [Authorize(Policy = AuthorizationConstants.Policy.HasActiveLicense)]
    public async Task<ActionResult<RpcResponse>> Patch(
        [Required] string id,
        [FromBody][Required] UpdateWorkflowDto updateWorkflowDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var userInfo = this.GetUserInfo();

        // The route id is sent separately from the DTO, so the handler decides which workflow is
        // patched from the URL, not the body.
        var response = await mediator.Send(new UpdateWorkflowCommandRequest
        {
            WorkflowId = id,
            UpdateWorkflowDto = updateWorkflowDto,
            UserInfo = userInfo
        }, cancellationToken);

        return this.ReturnStatusCodesForHandlerResponse(response);
    }

    /// <summary>
    /// Returns a list of workflows.
    /// </summary>
    /// <param name="page">The page number.</param>
    /// <param name="pageSize">The page size.</param>
    /// <param name="includeDeleted">Whether deleted workflows should be included.</param>
    /// <param name="cancellationToken"><inheritdoc cref="CancellationToken" path="/summary"/></param>
    /// <response code="200">Workflows are successfully returned</response>
    [HttpGet]
    [ProducesResponseType(typeof(EnumerateWorkflowsDto), StatusCodes.Status200OK)]
    [EndpointSummary("List workflows (paginated)")]
    public async Task<ActionResult<EnumerateWorkflowsDto>> GetAll(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 10,
        bool includeDeleted = false,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The API page number is 1-based and QueryOptions is 0-based; page=1, pageSize=10 becomes
        // QueryOptions(0, 10). Page and pageSize are passed on without range checks, so page=0
        // gives an index of -1.
        var queryOptions = new QueryOptions(page - 1, pageSize);
        // The page of workflows and the total count are two separate queries; both use
        // includeDeleted so that TotalCount matches the set being paged.
        var workflows = await workflowRepository.GetAll(queryOptions, includeDeleted, cancellationToken);
        var totalCount = await workflowRepository.CountAll(includeDeleted, cancellationToken);
        // Entities are turned into DTOs through the builder rather than returned directly, so
        // entity fields never reach the response.
        var builtWorkflows = await workflowDtoBuilder.Build(workflows, cancellationToken);

        return Ok(new EnumerateWorkflowsDto
        {
            Entries = builtWorkflows,
            TotalCount = totalCount
        });
    }

    /// <summary>
    /// Returns a workflow by its ID.
    /// </summary>
    /// <param name="id">The workflow ID.</param>
    /// <param name="cancellationToken"><inheritdoc cref="CancellationToken" path="/summary"/></param>
    /// <response code="200">Workflow is successfully returned</response>
    /// <response code="404">Workflow with id is not found</response>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(WorkflowDto), StatusCodes.Status200OK)]
    [EndpointSummary("Get a workflow by ID")]
    public async Task<ActionResult<WorkflowDto>> GetById(
        [Required] string id,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var workflow = await workflowRepository.GetById(id, cancellationToken);
        // A null result from the repository means the id is unknown; the requested id is echoed in
        // the 404 text.
        if (workflow == null)
        {
            return NotFound("Could not find workflow with id: " + id);
        }

        var builtWorkflow = await workflowDtoBuilder.Build(workflow, cancellationToken);
        return Ok(builtWorkflow);
    }

    /// <summary>
    /// Returns technology statuses for a specific workflow.
    /// </summary>
    /// <param name="id">The workflow ID.</param>
    /// <param name="cancellationToken"><inheritdoc cref="CancellationToken" path="/summary"/></param>
    /// <response code="200">Technologies are successfully returned</response>
    /// <response code="404">Workflow not found or has no technologies</response>
    /// <response code="500">Internal error while retrieving technologies</response>
    [HttpGet("{id}/technologies")]
    [ProducesResponseType(typeof(WorkflowTechnologiesDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status500InternalServerError)]
    [EndpointSummary("Retrieve MetaDefender Core technology states for a workflow")]
    public async Task<ActionResult<WorkflowTechnologiesDto>> GetTechnologies(
        [Required] string id,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The handler decides not-found and error cases; this action only maps its result type
        // onto a response.
        var response = await mediator.Send(new GetWorkflowTechnologiesQuery { WorkflowId = id }, cancellationToken);

        // NotFound is wrapped in an RpcResponse body. Error and InternalError both become a
        // Problem (500) with a fallback message, and any other result type also becomes a 500 that
        // names that type.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(response.Technologies),
            HandlerResponse.ResultType.NotFound => NotFound(new RpcResponse
            {
                Result = RpcResponse.ResultType.NotFound,
                ResponseMessage = response.ResponseMessage
            }),
            HandlerResponse.ResultType.Error or HandlerResponse.ResultType.InternalError => Problem(
                response.ResponseMessage ?? $"Unexpected error happened while resolving technologies for workflow {id}"),
            _ => Problem($"Unexpected ResultType returned ({response.Result}) while resolving technologies for workflow {id}")
        };
    }
    /// <summary>
    /// A workflow counts as real-time enabled when it has at least one real-time scan setting; an
    /// empty list means it is not.
    /// </summary>
    private async Task<bool> IsRtpEnabledForWorkflow(string workflowId, CancellationToken cancellationToken)
    {
        var scanSettingsForWorkflow = await scanAdvancedRepository.GetRealTimeScansForWorkflow(workflowId, cancellationToken);
        return scanSettingsForWorkflow.Count != 0;
    }
}
