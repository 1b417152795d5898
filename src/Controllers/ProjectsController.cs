/*
 * Exposes project management over HTTP under both an unversioned route and a version-segment
 * route. Callers must satisfy the administrative-privileges policy. Each action checks for
 * cancellation, wraps its route id and body into a mediator request, and sends that request
 * through the injected IMediator. Command actions pass the handler's response and the command's
 * name to ObjectResultHelper.GetObjectResult, which builds the HTTP result. The two read actions
 * build their results directly. Create and Update also require the active-license policy on top of
 * the class-level policy; the attach, detach and delete actions do not.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Dtos.Project;
using Jalridex.Mddso.Api.Mediator.Projects;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Controller for managing projects
/// </summary>
[ApiController]
[Produces("application/json")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("1.0")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Microsoft.AspNetCore.Http.Tags("Manage Projects")]
public class ProjectsController(IMediator mediator) : ControllerBase
{
    /// <summary>
    /// Create a new project
    /// </summary>
    [HttpPost]
    [Authorize(Policy = "HasActiveLicense")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status400BadRequest)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Create a project")]
    public async Task<ActionResult<ProjectCommandResponse>> Create([FromBody] CreateProjectDto dto, CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException if the request was aborted before dispatch, so no
        // command is sent for a cancelled call.
        cancellationToken.ThrowIfCancellationRequested();

        // Under [ApiController], automatic model-state validation of the body has already run by
        // this point; the DTO goes into the command unchanged.
        var response = await mediator.Send(new CreateProjectCommand(dto), cancellationToken);

        // The HTTP result comes from the helper, not from this action; the attributes above
        // advertise the outcomes as 200 or 400 carrying a ProjectCommandResponse.
        return ObjectResultHelper.GetObjectResult(response, nameof(CreateProjectCommand));
    }

    /// <summary>
    /// List all projects
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<ProjectDto>), StatusCodes.Status200OK)]
    [Microsoft.AspNetCore.Http.EndpointSummary("List projects")]
    public async Task<ActionResult<IEnumerable<ProjectDto>>> GetAll(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The query takes no filter or paging arguments, so every project it returns goes back in
        // one response.
        var projects = await mediator.Send(new GetProjectsQuery(), cancellationToken);
        // The result is wrapped in a 200 unchanged, so an empty sequence gives 200 with an empty
        // array, not 404.
        return Ok(projects);
    }

    /// <summary>
    /// Get a project by ID
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ProjectDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Get a project by ID")]
    public async Task<ActionResult<ProjectDto>> GetById([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The route id is forwarded as given; there is no format check here.
        var project = await mediator.Send(new GetProjectByIdQuery(id), cancellationToken);
        // A null result from the query is the only not-found signal; any non-null project is
        // returned with 200.
        return project is null ? NotFound() : Ok(project);
    }

    /// <summary>
    /// Update a project
    /// </summary>
    [HttpPut("{id}")]
    [Authorize(Policy = "HasActiveLicense")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Update a project")]
    public async Task<ActionResult<ProjectCommandResponse>> Update([Required] string id, [FromBody] UpdateProjectDto dto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The route id and the body travel separately into the command, so which project is
        // updated comes from the URL.
        var response = await mediator.Send(new UpdateProjectCommand(id, dto), cancellationToken);

        // The helper decides between success and failure statuses; the attributes advertise 200 or
        // 404 for this action.
        return ObjectResultHelper.GetObjectResult(response, nameof(UpdateProjectCommand));
    }

    /// <summary>
    /// Attach workflows to a project
    /// </summary>
    [HttpPost("{id}/workflows/attach")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Attach workflows to a project")]
    public async Task<ActionResult<ProjectCommandResponse>> AttachWorkflows([Required] string id, [FromBody] ProjectMembershipChangeDto dto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only the body's Ids list is forwarded. The same body type serves all four attach and
        // detach actions, which differ only in the command they send.
        var response = await mediator.Send(new AttachWorkflowsCommand(id, dto.Ids), cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(AttachWorkflowsCommand));
    }

    /// <summary>
    /// Detach workflows from a project
    /// </summary>
    [HttpPost("{id}/workflows/detach")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Detach workflows from a project")]
    public async Task<ActionResult<ProjectCommandResponse>> DetachWorkflows([Required] string id, [FromBody] ProjectMembershipChangeDto dto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This mirrors AttachWorkflows with the detach command; the same route id and Ids shape
        // apply.
        var response = await mediator.Send(new DetachWorkflowsCommand(id, dto.Ids), cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(DetachWorkflowsCommand));
    }

    /// <summary>
    /// Attach connections (services) to a project
    /// </summary>
    [HttpPost("{id}/storages/attach")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Attach connections (services) to a project")]
    public async Task<ActionResult<ProjectCommandResponse>> AttachStorages([Required] string id, [FromBody] ProjectMembershipChangeDto dto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The route uses "storages" while the summary says connections; the request sent is
        // AttachStoragesCommand with the body's Ids.
        var response = await mediator.Send(new AttachStoragesCommand(id, dto.Ids), cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(AttachStoragesCommand));
    }

    /// <summary>
    /// Detach connections (services) from a project
    /// </summary>
    [HttpPost("{id}/storages/detach")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Detach connections (services) from a project")]
    public async Task<ActionResult<ProjectCommandResponse>> DetachStorages([Required] string id, [FromBody] ProjectMembershipChangeDto dto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This mirrors AttachStorages but sends the detach command for the same project id and
        // Ids.
        var response = await mediator.Send(new DetachStoragesCommand(id, dto.Ids), cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(DetachStoragesCommand));
    }

    /// <summary>
    /// Delete a project
    /// </summary>
    [HttpDelete("{id}")]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProjectCommandResponse), StatusCodes.Status404NotFound)]
    [Microsoft.AspNetCore.Http.EndpointSummary("Delete a project")]
    public async Task<ActionResult<ProjectCommandResponse>> Delete([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only the route id is sent, and the action reads no body.
        var response = await mediator.Send(new DeleteProjectCommand(id), cancellationToken);

        // As with the other commands, the helper maps the response to 200 or 404 using the
        // command's name.
        return ObjectResultHelper.GetObjectResult(response, nameof(DeleteProjectCommand));
    }
}
