/*
 * Exposes admin-only HTTP endpoints that read and change the SMTP, Jira, Teams and telemetry
 * settings by passing work to MediatR handlers. Each action first checks for cancellation. It then
 * builds a request from route, query or body values, sends it through the mediator and turns the
 * handler's response into an HTTP result with ObjectResultHelper.GetObjectResult, passing the
 * request type's name. Most state-changing actions write an audit entry after the handler returns:
 * Information on success, Error otherwise. Teams update and delete instead pass the audit user
 * into the request, and Teams add writes no entry here. Reads are not audited.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings;
using System.ComponentModel.DataAnnotations;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Helpers;
using Mddso.Common.Logging;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Dtos.Settings.Teams;
using Jalridex.Mddso.Api.Integrations.Teams;
using Jalridex.Mddso.Api.Mediator.Teams.AddTeamsConnection;
using Jalridex.Mddso.Api.Mediator.Teams.UpdateTeamsConnection;
using Jalridex.Mddso.Api.Mediator.Teams.DeleteTeamsConnection;
using Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnection;
using Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnections;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;
using Jalridex.Mddso.Api.Mediator.Settings.Telemetry;
using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// The two route templates expose every action twice, once under the controller name and once under
/// a version segment without it, so SMTP is reachable at both api/Settings/smtp and
/// api/v{version}/smtp. The authorization policy here applies to every action, and none of them
/// overrides it.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Settings")]
public class SettingsController : Controller
{
    #region Fields/Constructors
    /// <summary>
    /// Records who changed which setting. Most command actions call it after the mediator returns,
    /// so an entry is written only once the handler has produced a response.
    /// </summary>
    private readonly IAuditLogger _auditLogger;
    
    /// <summary>
    /// Used only for the unexpected-result branch of Jira deletion. Every other outcome is reported
    /// through the response or the audit log.
    /// </summary>
    private readonly ILogger<SettingsController> _logger;
    /// <summary>
    /// Every action sends exactly one request through this. All persistence and external calls live
    /// in the handlers, not in this controller.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// All three dependencies come from the container and are stored unchanged. The constructor
    /// makes no null checks, so a missing registration fails at activation or at first use.
    /// </summary>
    public SettingsController(IAuditLogger auditLogger, ILogger<SettingsController> logger, IMediator mediator)
    {
        _auditLogger = auditLogger;
        _logger = logger;
        _mediator = mediator;
    }
    #endregion

    #region Smtp

    /// <summary>
    /// Wraps the body DTO in a command unchanged. The handler's result decides both the audit level
    /// and the HTTP status.
    /// </summary>
    [HttpPost("smtp")]
    [ProducesResponseType(typeof(Mediator.Smtp.AddSmtpServer.AddSmtpServerCommandResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Smtp.AddSmtpServer.AddSmtpServerCommandResponse), 400)]
    [EndpointSummary("Add a SMTP configuration")]
    public async Task<ActionResult<Mediator.Smtp.AddSmtpServer.AddSmtpServerCommandResponse>> AddSmtpServer([FromBody, Required] SmtpDto smtpDto, CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException before any work starts, so a request aborted by the
        // client never reaches the handler or the audit log.
        cancellationToken.ThrowIfCancellationRequested();

        var request = new Mediator.Smtp.AddSmtpServer.AddSmtpServerCommandRequest
        {
            SmtpDto = smtpDto
        };

        var response = await _mediator.Send(request, cancellationToken);

        // Logs the handler's own ResponseMessage, so a failed add is audited with the failure text
        // at Error level rather than being skipped.
        await _auditLogger.Log(
            response.Result == Mediator.HandlerResponse.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.SMTP_SERVERS,
            this.GetAuditUser(),
            response.ResponseMessage,
            cancellationToken);

        // The helper chooses the status code from the response. The action does not set any status
        // itself.
        return ObjectResultHelper.GetObjectResult(response, nameof (Mediator.Smtp.AddSmtpServer.AddSmtpServerCommandRequest));
    }

    /// <summary>
    /// PATCH takes PatchSmtpDto, a type separate from the add DTO. Which fields may be left out,
    /// and how omitted ones are treated, is decided by that DTO and its handler.
    /// </summary>
    [HttpPatch("smtp")]
    [ProducesResponseType(typeof(Mediator.Smtp.PatchSmtpServer.PatchSmtpServerCommandResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Smtp.PatchSmtpServer.PatchSmtpServerCommandResponse), 400)]
    [EndpointSummary("Partially update SMTP configuration")]
    public async Task<ActionResult<Mediator.Smtp.PatchSmtpServer.PatchSmtpServerCommandResponse>> PatchSmtpServer([FromBody, Required] PatchSmtpDto smtpDto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new Mediator.Smtp.PatchSmtpServer.PatchSmtpServerCommandRequest
        {
            SmtpDto = smtpDto
        }, cancellationToken);

        // Audited exactly like the add: the level comes from Result and the message from the
        // handler.
        await _auditLogger.Log(
            response.Result == Mediator.HandlerResponse.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.SMTP_SERVERS,
            this.GetAuditUser(),
            response.ResponseMessage,
            cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Smtp.PatchSmtpServer.PatchSmtpServerCommandRequest));
    }

    /// <summary>
    /// A read with no body and no audit entry. Even a failed lookup is returned only through the
    /// helper's result.
    /// </summary>
    [HttpGet("smtp")]
    [ProducesResponseType(typeof(Mediator.Smtp.GetSmtpServer.GetSmtpServerQueryResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Smtp.GetSmtpServer.GetSmtpServerQueryResponse), 400)]
    [EndpointSummary("Get a SMTP configuration")]
    public async Task<ActionResult<Mediator.Smtp.GetSmtpServer.GetSmtpServerQueryResponse>> GetSmtpServer(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var request = new Mediator.Smtp.GetSmtpServer.GetSmtpServerQueryRequest();

        var response = await _mediator.Send(request, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof (Mediator.Smtp.GetSmtpServer.GetSmtpServerQueryRequest));
    }
    #endregion

    #region Jira
    /// <summary>
    /// The Jira DTO is forwarded whole. Any validation of the connection details beyond model
    /// binding happens in the handler.
    /// </summary>
    [HttpPost("jira")]
    [ProducesResponseType(typeof(Mediator.Jira.AddJiraConnection.AddJiraConnectionCommandResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Jira.AddJiraConnection.AddJiraConnectionCommandResponse), 400)]
    [EndpointSummary("Add a Jira configuration")]
    public async Task<ActionResult<Mediator.Jira.AddJiraConnection.AddJiraConnectionCommandResponse>> AddJiraConnection(
        [FromBody, Required] JiraDto jiraDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new Mediator.Jira.AddJiraConnection.AddJiraConnectionCommandRequest
        {
            JiraDto = jiraDto
        }, cancellationToken);

        // Uses the JIRA_CONNECTION log type, which is shared by add, update and delete, so entries
        // are told apart only by their message.
        await _auditLogger.Log(
            response.Result == Mediator.HandlerResponse.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.JIRA_CONNECTION,
            this.GetAuditUser(),
            response.ResponseMessage,
            cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Jira.AddJiraConnection.AddJiraConnectionCommandRequest));
    }

    /// <summary>
    /// Returns all stored Jira connections in one response. There is no paging or filtering here.
    /// </summary>
    [HttpGet("jira")]
    [ProducesResponseType(typeof(Mediator.Jira.GetAllJiraConnections.GetAllJiraConnectionsQueryResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Jira.GetAllJiraConnections.GetAllJiraConnectionsQueryResponse), 400)]
    [EndpointSummary("Get all Jira configurations")]
    public async Task<ActionResult<Mediator.Jira.GetAllJiraConnections.GetAllJiraConnectionsQueryResponse>> GetAllJiraConnections(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var request = new Mediator.Jira.GetAllJiraConnections.GetAllJiraConnectionsQueryRequest();

        var response = await _mediator.Send(request, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Jira.GetAllJiraConnections.GetAllJiraConnectionsQueryRequest));
    }

    /// <summary>
    /// The route id is forwarded as a raw string. Whether it is well formed, and whether a missing
    /// id yields the declared 404, is left to the handler and the helper.
    /// </summary>
    [HttpGet("jira/{id}")]
    [ProducesResponseType(typeof(Mediator.Jira.GetJiraConnection.GetJiraConnectionByIdQueryResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Jira.GetJiraConnection.GetJiraConnectionByIdQueryResponse), 404)]
    [EndpointSummary("Get a Jira configuration by ID")]
    public async Task<ActionResult<Mediator.Jira.GetJiraConnection.GetJiraConnectionByIdQueryResponse>> GetJiraConnectionById([FromRoute] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new Mediator.Jira.GetJiraConnection.GetJiraConnectionByIdQueryRequest
        {
            JiraId = id
        }, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Jira.GetJiraConnection.GetJiraConnectionByIdQueryRequest));
    }

    /// <summary>
    /// The id comes from the route and the new values from the body. They are combined into one
    /// command, so a body cannot redirect the update to another id.
    /// </summary>
    [HttpPut("jira/{id}")]
    [ProducesResponseType(typeof(Mediator.Jira.UpdateJiraConnection.UpdateJiraByIdCommandResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Jira.UpdateJiraConnection.UpdateJiraByIdCommandResponse), 404)]
    [EndpointSummary("Update a Jira configuration by ID")]
    public async Task<ActionResult<Mediator.Jira.UpdateJiraConnection.UpdateJiraByIdCommandResponse>> UpdateJiraConnectionById([FromRoute] string id,
        [FromBody, Required] JiraDto jiraDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new Mediator.Jira.UpdateJiraConnection.UpdateJiraConnectionByIdCommandRequest
        {
            JiraId = id,
            JiraDto = jiraDto
        }, cancellationToken);

        // Audited after the handler runs, with the level taken from Result, as for the add.
        await _auditLogger.Log(
            response.Result == Mediator.HandlerResponse.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.JIRA_CONNECTION,
            this.GetAuditUser(),
            response.ResponseMessage,
            cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Jira.UpdateJiraConnection.UpdateJiraConnectionByIdCommandRequest));
    }

    /// <summary>
    /// Looks up the projects through the stored connection identified by id. Nothing is written and
    /// nothing is audited.
    /// </summary>
    [HttpGet("jira/{id}/projects")]
    [ProducesResponseType(typeof(Mediator.Jira.GetJiraProjects.GetJiraProjectsQueryResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Jira.GetJiraProjects.GetJiraProjectsQueryResponse), 404)]
    [EndpointSummary("Get Jira projects")]
    public async Task<ActionResult<Mediator.Jira.GetJiraProjects.GetJiraProjectsQueryResponse>> GetJiraProjects([FromRoute] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new Mediator.Jira.GetJiraProjects.GetJiraProjectsQueryRequest
        {
            JiraId = id
        },
        cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Jira.GetJiraProjects.GetJiraProjectsQueryRequest));
    }

    /// <summary>
    /// Unlike the other actions, this one maps failure results to HTTP responses itself and audits
    /// only a successful deletion.
    /// </summary>
    [HttpDelete("jira/{id}")]
    [ProducesResponseType(typeof(Mediator.Jira.DeleteJiraConnection.DeleteJiraConnectionByIdCommandResponse), 200)]
    [ProducesResponseType(typeof(Mediator.Jira.DeleteJiraConnection.DeleteJiraConnectionByIdCommandResponse), 404)]
    [EndpointSummary("Delete a Jira configuration by ID")]
    public async Task<ActionResult<Mediator.Jira.DeleteJiraConnection.DeleteJiraConnectionByIdCommandResponse>> DeleteJiraConnectionById([FromRoute] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var request = new Mediator.Jira.DeleteJiraConnection.DeleteJiraConnectionByIdCommandRequest
        {
            JiraId = id,
        };

        var response = await _mediator.Send(request, cancellationToken);

        // Only non-success results enter this block. A success skips it and falls through to the
        // audit and the helper.
        if (response.Result != Mediator.HandlerResponse.ResultType.Success)
        {
            // NotFound becomes 404 and Error becomes 400. Any other non-success value is logged
            // and also returned as 400, with the response as the body in every case.
            switch (response?.Result)
            {
                case Mediator.HandlerResponse.ResultType.NotFound:
                    return NotFound(response);

                case Mediator.HandlerResponse.ResultType.Error:
                    return BadRequest(response);

                default:
                    // Id is a structured-logging placeholder, so the value is stored as a named
                    // property instead of being interpolated into the text.
                    _logger.LogError("mediator.Send for DeleteJiraConnectionByIdCommandRequest returned an unhandled error for JiraId={id}!", id);
                    return BadRequest(response);
            }
        }

        // Reached only after success, with a fixed message built from the route value: for id "42"
        // the entry reads "Deleted Jira connection with ID 42". Failed deletions leave no audit
        // entry.
        await _auditLogger.Log(
            LogLevel.Information,
            LogType.JIRA_CONNECTION,
            this.GetAuditUser(),
            $"Deleted Jira connection with ID {id}",
            cancellationToken);

        // By this point the result is Success, so the helper returns the success shape.
        return ObjectResultHelper.GetObjectResult(response, nameof(Mediator.Jira.DeleteJiraConnection.DeleteJiraConnectionByIdCommandRequest));
    }
    #endregion

    #region Teams

    /// <summary>
    /// Declares 201 on success, unlike the 200 of the SMTP and Jira adds. The body parameter lacks
    /// Required, and this action writes no audit entry.
    /// </summary>
    [HttpPost("teams")]
    [ProducesResponseType(typeof(AddTeamsConnectionCommandResponse), 201)]
    [ProducesResponseType(typeof(AddTeamsConnectionCommandResponse), 400)]
    [EndpointSummary("Add a Teams configuration")]
    public async Task<ActionResult<AddTeamsConnectionCommandResponse>> AddTeamsConnection(
        [FromBody] AddTeamsDto request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Copies the four fields one by one into the command instead of forwarding the DTO, so a
        // field added to AddTeamsDto is not sent unless it is added here too.
        var response = await _mediator.Send(new AddTeamsConnectionCommandRequest
        {
            Name = request.Name,
            ApiKey = request.ApiKey,
            ProductAddress = request.ProductAddress,
            WebhookUrl = request.WebhookUrl
        }, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response,
            nameof(AddTeamsConnectionCommandRequest));
    }

    /// <summary>
    /// Lists every stored Teams connection. It has no parameters other than cancellation.
    /// </summary>
    [HttpGet("teams")]
    [ProducesResponseType(typeof(GetTeamsConnectionsQueryResponse), 200)]
    [ProducesResponseType(typeof(GetTeamsConnectionsQueryResponse), 400)]
    [EndpointSummary("Get all Teams configurations")]
    public async Task<ActionResult<GetTeamsConnectionsQueryResponse>> GetAllTeamsConnections(
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var request = new GetTeamsConnectionsQueryRequest();

        var response = await _mediator.Send(request, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response,
            nameof(GetTeamsConnectionsQueryRequest));
    }

    /// <summary>
    /// Forwards the route value as TeamsId. Producing the declared 404 is left to the handler and
    /// the helper.
    /// </summary>
    [HttpGet("teams/{id}")]
    [ProducesResponseType(typeof(GetTeamsConnectionQueryResponse), 200)]
    [ProducesResponseType(typeof(GetTeamsConnectionQueryResponse), 404)]
    [EndpointSummary("Get a Teams configuration by ID")]
    public async Task<ActionResult<GetTeamsConnectionQueryResponse>> GetTeamsConnectionById(
        [FromRoute] string id,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new GetTeamsConnectionQueryRequest
        {
            TeamsId = id
        }, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response,
            nameof(GetTeamsConnectionQueryRequest));
    }

    /// <summary>
    /// The audit user travels inside the command, so the handler does the auditing for this update
    /// and no log call follows here.
    /// </summary>
    [HttpPut("teams/{id}")]
    [ProducesResponseType(typeof(UpdateTeamsConnectionCommandResponse), 200)]
    [ProducesResponseType(typeof(UpdateTeamsConnectionCommandResponse), 404)]
    [EndpointSummary("Update a Teams configuration by ID")]
    public async Task<ActionResult<UpdateTeamsConnectionCommandResponse>> UpdateTeamsConnectionById(
        [FromRoute] string id,
        [FromBody, Required] UpdateTeamsDto teamsDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The route id and the body fields are combined into one command. Name, ApiKey,
        // ProductAddress and WebhookUrl are copied individually, the same way as on add.
        var response = await _mediator.Send(new UpdateTeamsConnectionCommandRequest
        {
            TeamsId = id,
            AuditUser = this.GetAuditUser(),
            Name = teamsDto.Name,
            ApiKey = teamsDto.ApiKey,
            ProductAddress = teamsDto.ProductAddress,
            WebhookUrl = teamsDto.WebhookUrl
        }, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response,
            nameof(UpdateTeamsConnectionCommandRequest));
    }

    /// <summary>
    /// The audit user is again passed into the command, leaving both the deletion and its audit
    /// entry to the handler.
    /// </summary>
    [HttpDelete("teams/{id}")]
    [ProducesResponseType(typeof(DeleteTeamsConnectionCommandResponse), 200)]
    [ProducesResponseType(typeof(DeleteTeamsConnectionCommandResponse), 404)]
    [EndpointSummary("Delete a Teams configuration by ID")]
    public async Task<ActionResult<DeleteTeamsConnectionCommandResponse>> DeleteTeamsConnectionById(
        [FromRoute] string id,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new DeleteTeamsConnectionCommandRequest
        {
            TeamsId = id,
            AuditUser = this.GetAuditUser()
        }, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response,
            nameof(DeleteTeamsConnectionCommandRequest));
    }
    #endregion

    #region Telemetry

    /// <summary>
    /// The read is unaudited. Unlike the sections above, the telemetry actions carry no
    /// EndpointSummary attribute.
    /// </summary>
    [HttpGet("telemetry")]
    [ProducesResponseType(typeof(GetTelemetryQueryResponse), 200)]
    public async Task<ActionResult<GetTelemetryQueryResponse>> GetTelemetry(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var response = await _mediator.Send(new GetTelemetryQueryRequest(), cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(GetTelemetryQueryRequest));
    }

    /// <summary>
    /// The audit message is built from the requested value, not from the stored outcome.
    /// Enabled=true with a failing handler is logged as "Telemetry enabled" at Error level.
    /// </summary>
    [HttpPut("telemetry/enabled")]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 200)]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 400)]
    public async Task<ActionResult<TelemetryCommandResponse>> SetTelemetryEnabled(
        [FromBody, Required] UpdateTelemetryEnabledRequestDto request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only the Enabled flag is copied from the body DTO into the command.
        var response = await _mediator.Send(new SetTelemetryEnabledCommandRequest { Enabled = request.Enabled }, cancellationToken);
        await _auditLogger.Log(
            response.Result == ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.TELEMETRY_SETTINGS_UPDATED,
            this.GetAuditUser(),
            "Telemetry " + (request.Enabled ? "enabled" : "disabled"),
            cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(SetTelemetryEnabledCommandRequest));
    }

    /// <summary>
    /// Switches sending to JALRIDEX independently of the general telemetry flag. It is audited the
    /// same way, from the requested value.
    /// </summary>
    [HttpPut("telemetry/jalridex")]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 200)]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 400)]
    public async Task<ActionResult<TelemetryCommandResponse>> SetSendToJalridex(
        [FromBody, Required] UpdateSendToJalridexRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // Checks cancellation before dispatch, so a cancelled request changes nothing and writes
        // no audit entry.
        cancellationToken.ThrowIfCancellationRequested();
        // Only the single flag is copied into the command. The general telemetry setting is not
        // part of this request.
        var response = await _mediator.Send(new SetSendToJalridexCommandRequest { SendToJalridexEnabled = request.SendToJalridexEnabled }, cancellationToken);
        // Shares the TELEMETRY_SETTINGS_UPDATED log type with the general switch. The "JALRIDEX
        // telemetry" prefix is what tells the two entries apart.
        await _auditLogger.Log(
            response.Result == ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.TELEMETRY_SETTINGS_UPDATED,
            this.GetAuditUser(),
            "JALRIDEX telemetry " + (request.SendToJalridexEnabled ? "enabled" : "disabled"),
            cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(SetSendToJalridexCommandRequest));
    }

    /// <summary>
    /// The whole collector DTO is passed as Collector. Any checks on duplicates or on the endpoint
    /// format belong to the handler.
    /// </summary>
    [HttpPost("telemetry/collectors")]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 200)]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 400)]
    public async Task<ActionResult<TelemetryCommandResponse>> AddTelemetryCollector(
        [FromBody, Required] TelemetryCollectorRequestDto request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Sends the add command with the unchanged request DTO.
        var response = await _mediator.Send(new AddTelemetryCollectorCommandRequest { Collector = request }, cancellationToken);
        // The message appends request.EndpointUrl. C# string concatenation turns a null into an
        // empty string, so a missing URL yields "Added telemetry collector " rather than an
        // exception.
        await _auditLogger.Log(
            response.Result == ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.TELEMETRY_COLLECTOR_ADDED,
            this.GetAuditUser(),
            "Added telemetry collector " + request.EndpointUrl,
            cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(AddTelemetryCollectorCommandRequest));
    }

    /// <summary>
    /// There is no id in the route. The body DTO alone describes the collector to change.
    /// </summary>
    [HttpPut("telemetry/collectors")]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 200)]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 404)]
    public async Task<ActionResult<TelemetryCommandResponse>> UpdateTelemetryCollector(
        [FromBody, Required] TelemetryCollectorRequestDto request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var response = await _mediator.Send(new UpdateTelemetryCollectorCommandRequest { Collector = request }, cancellationToken);
        // Logged under TELEMETRY_SETTINGS_UPDATED rather than a collector-specific type, unlike
        // add and remove, which have their own log types.
        await _auditLogger.Log(
            response.Result == ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.TELEMETRY_SETTINGS_UPDATED,
            this.GetAuditUser(),
            "Updated telemetry collector " + request.EndpointUrl,
            cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(UpdateTelemetryCollectorCommandRequest));
    }

    /// <summary>
    /// The endpoint URL comes from the query string, so a client must percent-encode it. If it is
    /// missing, the Required attribute fails model validation before the action runs.
    /// </summary>
    [HttpDelete("telemetry/collectors")]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 200)]
    [ProducesResponseType(typeof(TelemetryCommandResponse), 404)]
    public async Task<ActionResult<TelemetryCommandResponse>> RemoveTelemetryCollector(
        [FromQuery, Required] string endpointUrl,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only the URL is sent. The collector to remove is identified by that string alone.
        var response = await _mediator.Send(new RemoveTelemetryCollectorCommandRequest { EndpointUrl = endpointUrl }, cancellationToken);
        // The entry is written whatever the result, with the level from Result and the message
        // naming the URL the client asked to remove.
        await _auditLogger.Log(
            response.Result == ResultType.Success ? LogLevel.Information : LogLevel.Error,
            LogType.TELEMETRY_COLLECTOR_REMOVED,
            this.GetAuditUser(),
            "Removed telemetry collector " + endpointUrl,
            cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(RemoveTelemetryCollectorCommandRequest));
    }
    #endregion
}
