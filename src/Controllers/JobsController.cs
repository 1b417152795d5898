using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Jobs.CancelJob;
using Jalridex.Mddso.Api.Mediator.Jobs.CreateScheduledJob;
using Jalridex.Mddso.Api.Mediator.Jobs.DeleteJobs;
using Jalridex.Mddso.Api.Mediator.Jobs.GetJobById;
using Jalridex.Mddso.Api.Mediator.Jobs.GetJobs;
using Jalridex.Mddso.Api.Mediator.Jobs.StartJob;
using Jalridex.Mddso.Api.Mediator.Jobs.StartRtpJob;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Jobs V2 API - Controller for job management with trigger type awareness
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Jobs (V2)")]
public class JobsController : ControllerBase
{
    private IMediator mediator;

    /// <summary>
    /// Initializes the Jobs controller.
    /// </summary>
    /// <param name="mediator">The mediator used to dispatch requests.</param>
    public JobsController(IMediator mediator)
    {
        // The controller keeps no other state; every endpoint only forwards a request through this
        // mediator and maps the handler's result, so business rules live in the handlers.
        this.mediator = mediator;
    }

    /// <summary>
    /// Start a Scan Now job over one or more targets.
    /// </summary>
    /// <param name="startJobDto">The start job dto.</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>An IActionResult indicating success or failure.</returns>
    [HttpPost]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Start a Scan Now job over one or more targets (each target carries its own StorageId, so a single job may mix protocols)")]
    [ProducesResponseType(typeof(StartJobResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse),StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(StartJobResponseDto), StatusCodes.Status207MultiStatus)]
    public async Task<ActionResult> StartJob(
        [FromBody, Required] StartJobDto startJobDto,
        CancellationToken cancellationToken)
    {
        // The caller's identity from GetUserInfo travels with the command so the handler can act
        // on the user's behalf; the start, cancel and delete endpoints also need the
        // HasActiveLicense policy on top of the class-wide administrative policy.
        var response = await mediator.Send(new StartJobCommandRequest{ Dto = startJobDto, UserInfo = this.GetUserInfo()}, cancellationToken);
        // The projection runs only when ReturnStatusCodesForHandlerResponse builds a success body;
        // the same StartJobResponseDto is declared for 207, so several targets may start while
        // others fail, and a status of Success in the body does not by itself mean every target
        // started.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new StartJobResponseDto
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = r.ResponseMessage,
            JobIds = r.JobIds,
            TriggerType = r.TriggerType,
            Priority = r.Priority,
            EnabledRepositories = []
        });
    }

    /// <summary>
    /// Start a Real-Time Protection job over one or more targets.
    /// </summary>
    /// <param name="startRtpJobDto">The start RTP job dto.</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>An IActionResult indicating success or failure.</returns>
    [HttpPost("rtp")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Start a Real-Time Protection job over one or more targets (each target carries its own StorageId)")]
    [ProducesResponseType(typeof(StartJobResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse),StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(StartJobResponseDto), StatusCodes.Status207MultiStatus)]
    public async Task<ActionResult> StartRtpJob(
        [FromBody, Required] StartRtpJobDto startRtpJobDto,
        CancellationToken cancellationToken)
    {
        var response = await mediator.Send(new StartRtpJobCommandRequest { Dto = startRtpJobDto, UserInfo = this.GetUserInfo() }, cancellationToken);
        // Unlike the Scan Now mapping, this one also copies EnabledRepositories, so a new field on
        // the RTP handler response reaches the client only if it is added here too.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new StartJobResponseDto
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = r.ResponseMessage,
            JobIds = r.JobIds,
            TriggerType = r.TriggerType,
            Priority = r.Priority,
            EnabledRepositories = r.EnabledRepositories
        });
    }

    /// <summary>
    /// Create a scheduled job with a recurrence pattern.
    /// </summary>
    /// <param name="createScheduledJobDto">The create scheduled job dto.</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>An IActionResult indicating success or failure.</returns>
    [HttpPost("scheduled")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Create a scheduled job with a recurrence pattern")]
    [ProducesResponseType(typeof(CreateScheduledJobResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(CreateScheduledJobResponseDto), StatusCodes.Status207MultiStatus)]
    public async Task<ActionResult> CreateScheduledJob(
        [FromBody, Required] CreateScheduledJobDto createScheduledJobDto,
        CancellationToken cancellationToken)
    {
        // The recurrence pattern is not checked here; any rejection of it has to come back from
        // the handler, and the declared 400 carries an RpcResponse rather than this DTO.
        var response = await mediator.Send(new CreateScheduledJobCommandRequest { Dto = createScheduledJobDto, UserInfo = this.GetUserInfo() }, cancellationToken);
        // FailedRepositories is returned alongside JobIds because a 207 is declared, so one
        // scheduled request can produce jobs for some repositories and failures for others.
        return this.ReturnStatusCodesForHandlerResponse(response, r => new CreateScheduledJobResponseDto
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = r.ResponseMessage,
            JobIds = r.JobIds,
            Priority = r.Priority,
            NextRunTime = r.NextRunTime,
            FailedRepositories = r.FailedRepositories
        });
    }

    /// <summary>
    /// Cancel a job (for RealTime jobs this disables RTP).
    /// </summary>
    /// <param name="id">The job ID to cancel</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>An ActionResult representing the outcome of the cancellation operation.</returns>
    [HttpPost("{id}/cancel")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Cancel a job (for RealTime jobs this disables RTP)")]
    [ProducesResponseType(typeof(CancelJobResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult> CancelJob([Required] string id, CancellationToken cancellationToken)
    {
        // The id comes from the route and reaches the handler as given, with no format check; an
        // unknown id is expected to come back as the declared 404.
        var response = await mediator.Send(new CancelJobCommandRequest { JobId = id, UserInfo = this.GetUserInfo() }, cancellationToken);
        return this.ReturnStatusCodesForHandlerResponse(response, r => new CancelJobResponseDto {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = r.ResponseMessage,
            JobId = r.JobId,
            TriggerType = r.TriggerType,
            Status = r.Status
        });
    }

    /// <summary>
    /// List jobs (paginated, queryable by trigger type).
    /// </summary>
    /// <param name="query">The pagination and filter query.</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>The paginated job summaries.</returns>
    [HttpGet]
    [EndpointSummary("List jobs (paginated, queryable by trigger type)")]
    [ProducesResponseType(typeof(JobsPageDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<JobsPageDto>> GetJobs([FromQuery] GetJobsQueryDto query, CancellationToken cancellationToken)
    {
        // Listing and fetching need only administrative privileges, not an active license, and
        // pass no user info, so the handlers cannot filter by caller.
        var response = await mediator.Send(new GetJobsQueryRequest { Query = query }, cancellationToken);
        // Here the handler's page object is returned as it is, with no wrapping RpcResponse
        // fields, which is why this action is typed ActionResult<JobsPageDto>.
        return this.ReturnStatusCodesForHandlerResponse(response, r => r.Page);
    }

    /// <summary>
    /// Get a single job by id.
    /// </summary>
    /// <param name="id">The job id.</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>The job detail.</returns>
    [HttpGet("{id}")]
    [EndpointSummary("Get a single job by id")]
    [ProducesResponseType(typeof(JobDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<JobDto>> GetJobById([Required] string id, CancellationToken cancellationToken)
    {
        var response = await mediator.Send(new GetJobByIdQueryRequest { JobId = id }, cancellationToken);
        return this.ReturnStatusCodesForHandlerResponse(response, r => r.Job);
    }

    /// <summary>
    /// Bulk delete jobs (trigger-agnostic).
    /// </summary>
    /// <param name="deleteJobsDto">The job ids to delete.</param>
    /// <param name="cancellationToken">Cancellation token for the request</param>
    /// <returns>The delete outcome: deleted and failed job ids.</returns>
    [HttpDelete]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Bulk delete jobs (trigger-agnostic)")]
    [ProducesResponseType(typeof(DeleteJobsResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> DeleteJobs(
        [FromBody, Required] DeleteJobsDto deleteJobsDto,
        CancellationToken cancellationToken)
    {
        // Only JobIds is read from the DTO; empty or duplicate ids are left to the handler, which
        // reports per-id outcomes as DeletedJobIds and FailedJobIds, so a success status may still
        // list failures.
        var response = await mediator.Send(new DeleteJobsCommandRequest { JobIds = deleteJobsDto.JobIds, UserInfo = this.GetUserInfo() }, cancellationToken);
        return this.ReturnStatusCodesForHandlerResponse(response, r => new DeleteJobsResponseDto
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = r.ResponseMessage,
            DeletedJobIds = r.DeletedJobIds,
            FailedJobIds = r.FailedJobIds
        });
    }
}
