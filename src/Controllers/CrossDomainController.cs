/*
 * Provides the administrative HTTP API for cross-domain transfers. It can receive a whole file as
 * a raw stream and read or set the global lowside and highside configuration. It also reads
 * operation logs and notifications, accepts lowside configuration-change notifications, and adds,
 * updates and deletes per-storage lowside and highside configurations. Each action turns route,
 * query, header or body input into a MediatR request, sends it through the injected mediator, and
 * gives the handler's result to ReturnStatusCodesForHandlerResponse to form the HTTP result. The
 * controller keeps no per-request state beyond the mediator and logger supplied by dependency
 * injection. When no query options arrive, the logs action falls back to QueryOptions.Default,
 * reached through global:: because inside this namespace a bare Mddso would resolve to
 * Jalridex.Mddso.
 */
using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using MediatR;
using Jalridex.Mddso.Api.Dtos;
using Jalridex.Mddso.Api.Dtos.CrossDomain;
using Jalridex.Mddso.Api.Dtos.Settings.Highside;
using Jalridex.Mddso.Api.Dtos.Settings.Lowside;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration;
using Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalLowsideConfiguration;
using Jalridex.Mddso.Api.Mediator.CrossDomain.Logs;
using Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;
using Jalridex.Mddso.Api.Mediator.Highside.AddHighsideConfig;
using Jalridex.Mddso.Api.Mediator.Highside.DeleteHighsideConfig;
using Jalridex.Mddso.Api.Mediator.Highside.GetHighsideStorageConfig;
using Jalridex.Mddso.Api.Mediator.Highside.ReceiveConfigurationNotification;
using Jalridex.Mddso.Api.Mediator.Highside.ReceiveFileStream;
using Jalridex.Mddso.Api.Mediator.Highside.UpdateHighsideConfig;
using Jalridex.Mddso.Api.Mediator.Lowside.AddLowsideConfig;
using Jalridex.Mddso.Api.Mediator.Lowside.DeleteLowsideConfig;
using Jalridex.Mddso.Api.Mediator.Lowside.GetLowsideStorageConfig;
using Jalridex.Mddso.Api.Mediator.Lowside.UpdateLowsideConfig;
using Jalridex.Mddso.Api.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Both route templates reach the same actions, so a path under api/cross-domain and one under the
/// versioned api/v{version}/cross-domain run identical code. The class-level authorization policy
/// covers every action, including the file-stream and notification endpoints. Because of
/// [ApiController], a missing or invalid [Required] body is rejected with 400 by model validation
/// before the action body runs.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/cross-domain")]
[Route("api/v{version:apiVersion}/cross-domain")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Cross Domain transfers")]
public sealed class CrossDomainController : ControllerBase
{
	/* Private Members */
	private IMediator _mediator;
	/// <summary>
	/// Only ReceiveFileStream and ReceiveLowsideConfigurationNotification write to this logger,
	/// each once before dispatching.
	/// </summary>
	private readonly ILogger<CrossDomainController> _logger;

	/* Constructor */
	public CrossDomainController(IMediator mediator, ILogger<CrossDomainController> logger)
	{
		// Every action reaches its handler through this mediator's Send; no action calls a handler
		// directly.
		_mediator = mediator;
		// Stored for the two logging actions; the other actions leave it unused.
		_logger = logger;
	}

	/* ENDPOINTS */

	/// <summary>
	/// Receives a complete file as a single framed binary stream. The file
	/// is described by request headers rather than by the URL, and the
	/// request is cancelled when the client disconnects.
	/// </summary>
	[HttpPost("file-stream")]
	[Consumes("application/octet-stream")]
	[RequestSizeLimit(10L * 1024 * 1024 * 1024)]
	[ProducesResponseType(StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	[ProducesResponseType(StatusCodes.Status500InternalServerError)]
	[EndpointSummary("Receive a full file as a single framed binary stream with manifest in headers")]
	public async Task<ActionResult<ReceiveFileStreamCommandResponse>> ReceiveFileStream([FromHeader] ReceiveFileStreamDto receiveFileStreamDto)
	{
		// The header values are logged exactly as received, before any byte of the body is read
		// and before the handler checks them. Request.ContentLength is null when the client sends
		// no Content-Length header, for example with chunked transfer encoding, so the log then
		// shows an empty value.
		_logger.LogInformation(
			"Receiving file stream for transmission {TransmissionId}. File={FileName}, size={FileSizeBytes}, chunks={TotalChunks}, Content-Length={ContentLength}.",
			receiveFileStreamDto.TransmissionId,
			receiveFileStreamDto.FileName,
			receiveFileStreamDto.FileSizeBytes,
			receiveFileStreamDto.TotalChunks,
			Request.ContentLength);

		// Request.Body is handed over unread as a forward-only network stream, so the handler must
		// consume it within this request and cannot rewind it. HttpContext.RequestAborted is used
		// instead of an action parameter, and it cancels the handler when the client disconnects.
		// The size limit 10L * 1024 * 1024 * 1024 equals 10,737,418,240 bytes; the L suffix keeps
		// the product in long, because in int it would overflow past 2,147,483,647.
		var result = await _mediator.Send(new ReceiveFileStreamCommandRequest
		{
			TransmissionId = receiveFileStreamDto.TransmissionId,
			FileName = receiveFileStreamDto.FileName,
			FileSizeBytes = receiveFileStreamDto.FileSizeBytes,
			TotalChunks = receiveFileStreamDto.TotalChunks,
			ChunkSizeBytes = receiveFileStreamDto.ChunkSizeBytes,
			Body = Request.Body,
			StorageName = receiveFileStreamDto.StorageName,
			RepositoryName = receiveFileStreamDto.RepositoryName,
			Reference = receiveFileStreamDto.Reference,
			Organization = receiveFileStreamDto.Organization,
		}, HttpContext.RequestAborted);

		// The helper turns the handler's result into the HTTP response, whether the result is
		// success or failure. The same call with a null second argument ends every action in this
		// controller.
		return this.ReturnStatusCodesForHandlerResponse(result, null);
	}

	/* Global Configuration Endpoints */

	/// <summary>
	/// Gets the indication if a global lowside configuration exists.
	/// </summary>
	[HttpGet("global-config/lowside")]
	[ProducesResponseType(typeof(GetGlobalLowsideConfigurationQueryResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status404NotFound)]
	[EndpointSummary("Get global lowside configuration")]
	public async Task<ActionResult<GetGlobalLowsideConfigurationQueryResponse>> GetGlobalLowsideConfiguration(CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new GetGlobalLowsideConfigurationQuery(), cancellationToken), null);

	/// <summary>
	/// Sets global lowside configuration.
	/// </summary>
	[HttpPut("global-config/lowside")]
	[ProducesResponseType(StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	[EndpointSummary("Set global lowside configuration")]
	public async Task<ActionResult<SetGlobalLowsideConfigurationCommandResponse>> SetGlobalLowsideConfiguration([Required][FromBody] GlobalLowsideConfigurationDto request, CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new SetGlobalLowsideConfigurationCommand { Configuration = request }, cancellationToken), null);

	/// <summary>
	/// Disables global lowside configuration.
	/// </summary>
	[HttpPost("global-config/lowside/disable")]
	[ProducesResponseType(StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status404NotFound)]
	[EndpointSummary("Disable global lowside configuration")]
	public async Task<ActionResult<DisableGlobalLowsideConfigurationCommandResponse>> DisableGlobalLowsideConfiguration(CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new DisableGlobalLowsideConfigurationCommand(), cancellationToken), null);

	/// <summary>
	/// Gets the indication if a global highside configuration exists.
	/// </summary>
	[HttpGet("global-config/highside")]
	[ProducesResponseType(typeof(GetGlobalHighsideConfigurationQueryResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status404NotFound)]
	[EndpointSummary("Get global highside configuration")]
	public async Task<ActionResult<GetGlobalHighsideConfigurationQueryResponse>> GetGlobalHighsideConfiguration(CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new GetGlobalHighsideConfigurationQuery(), cancellationToken), null);

	/// <summary>
	/// Sets global highside configuration.
	/// </summary>
	[HttpPut("global-config/highside")]
	[ProducesResponseType(StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	[EndpointSummary("Set global highside configuration")]
	public async Task<ActionResult<SetGlobalHighsideConfigurationCommandResponse>> SetGlobalHighsideConfiguration([Required][FromBody] GlobalHighsideConfigurationDto request, CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new SetGlobalHighsideConfigurationCommand { Configuration = request }, cancellationToken), null);

	/// <summary>
	/// Disables global highside configuration.
	/// </summary>
	[HttpPost("global-config/highside/disable")]
	[ProducesResponseType(StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status404NotFound)]
	[EndpointSummary("Disable global highside configuration")]
	public async Task<ActionResult<DisableGlobalHighsideConfigurationCommandResponse>> DisableGlobalHighsideConfiguration(CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new DisableGlobalHighsideConfigurationCommand(), cancellationToken), null);

	/* Cross-Domain Log Endpoints */

	/// <summary>
	/// Gets paginated cross-domain operation logs with optional filtering.
	/// </summary>
	[HttpGet("logs")]
	[ProducesResponseType(typeof(GetCrossDomainLogsQueryResponse), StatusCodes.Status200OK)]
	[EndpointSummary("Get cross-domain operation logs")]
	public async Task<ActionResult<GetCrossDomainLogsQueryResponse>> GetLogs([FromQuery] QueryOptionsDto options = null, CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new GetCrossDomainLogsQuery
		{
			Options = options?.ToQueryOptions() ?? global::Mddso.Common.Data.Repositories.Generics.QueryOptions.Default,
		}, cancellationToken), null);

	/* Cross-Domain Notification Endpoints */

	/// <summary>
	/// Receives a configuration change notification from the lowside sender.
	/// Recipient: highside. Delegated for handling to
	/// <see cref="Mediator.Highside.ReceiveConfigurationNotification.ReceiveLowsideConfigurationNotification"/>.
	/// </summary>
	[HttpPost("lowside-configuration-notifications")]
	[ProducesResponseType(typeof(ReceiveLowsideConfigurationNotificationResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	[EndpointSummary("Receive a lowside configuration change notification")]
	public async Task<ActionResult<ReceiveLowsideConfigurationNotificationResponse>> ReceiveLowsideConfigurationNotification([Required][FromBody] LowsideConfigurationNotification request)
	{
		// Because the log is written before dispatch, a notification is recorded even when the
		// handler later rejects it or throws.
		_logger.LogInformation(
			"Received lowside configuration notification: {ChangeType} for storage {StorageName}.",
			request.ChangeType, request.StorageName);

		// Only StorageName, ProtocolType and ChangeType are copied from the body into the request.
		// No cancellation token is passed, so a client disconnect does not cancel this handler.
		var result = await _mediator.Send(new ReceiveLowsideConfigurationNotification
		{
			StorageName = request.StorageName,
			ProtocolType = request.ProtocolType,
			ChangeType = request.ChangeType,
		});

		// Status codes come from the handler's result, matching the 200/400 responses declared
		// above.
		return this.ReturnStatusCodesForHandlerResponse(result, null);
	}

	/// <summary>
	/// Gets all cross-domain notifications, ordered by most recent first.
	/// </summary>
	[HttpGet("notifications")]
	[ProducesResponseType(typeof(GetCrossDomainNotificationsQueryResponse), StatusCodes.Status200OK)]
	[EndpointSummary("Get all cross-domain notifications")]
	public async Task<ActionResult<GetCrossDomainNotificationsQueryResponse>> GetNotifications(CancellationToken cancellationToken = default)
		=> this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new GetCrossDomainNotificationsQuery(), cancellationToken), null);

	/* Lowside Configuration Endpoints */

	/// <summary>
	/// Gets a lowside configuration.
	/// </summary>
	[HttpGet("storage-config/lowside")]
	[ProducesResponseType(typeof(GetLowsideStorageConfigQueryResponse), StatusCodes.Status200OK)]
	[EndpointSummary("Get a lowside configuration by storage ID")]
	public async Task<ActionResult<GetLowsideStorageConfigQueryResponse>> GetLowsideStorageConfigs(CancellationToken cancellationToken = default)
	{
		// Throws OperationCanceledException if the request was already aborted, so no mediator
		// request is built for a client that has gone. The same guard opens each storage-config
		// action below.
		cancellationToken.ThrowIfCancellationRequested();

		// The query has no parameters; which configurations come back is decided entirely by its
		// handler.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new GetLowsideStorageConfigQuery(), cancellationToken), null);
	}

	/// <summary>
	/// Add a new lowside configuration.
	/// </summary>
	[HttpPost("storage-config/lowside")]
	[ProducesResponseType(typeof(AddLowsideConfigurationCommandResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(AddLowsideConfigurationCommandResponse), StatusCodes.Status400BadRequest)]
	[EndpointSummary("Add a lowside configuration")]
	public async Task<ActionResult<AddLowsideConfigurationCommandResponse>> AddLowsideConfiguration([FromBody][Required] CreateLowsideConfigurationDto request, CancellationToken cancellationToken = default)
	{
		// Gives an early exit before the add command is sent, as in the get action above.
		cancellationToken.ThrowIfCancellationRequested();

		// The bound body DTO is passed through unchanged as Configuration. Any checks beyond the
		// [Required] model-binding check happen in the handler, whose failure result becomes the
		// declared 400.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new AddLowsideConfigurationCommandRequest
		{
			Configuration = request,
		}, cancellationToken), null);
	}

	/// <summary>
	/// Update an existing lowside configuration by its ID.
	/// </summary>
	[HttpPut("storage-config/lowside/{id}")]
	[ProducesResponseType(typeof(UpdateLowsideConfigurationCommandResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(UpdateLowsideConfigurationCommandResponse), StatusCodes.Status404NotFound)]
	[EndpointSummary("Update a lowside configuration by ID")]
	public async Task<ActionResult<UpdateLowsideConfigurationCommandResponse>> UpdateLowsideConfigurationById([FromRoute] string id, [FromBody][Required] UpdateLowsideConfigurationDto request, CancellationToken cancellationToken = default)
	{
		// Checked before dispatch, as in the other storage-config actions.
		cancellationToken.ThrowIfCancellationRequested();

		// The route's {id} has no constraint, so any non-empty path segment binds as the string
		// ConfigurationId. Whether it names an existing configuration is left to the handler, and
		// an unknown id yields the declared 404.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new UpdateLowsideConfigurationCommand
		{
			ConfigurationId = id,
			Configuration = request,
		}, cancellationToken), null);
	}

	/// <summary>
	/// Delete an existing lowside configuration by its ID.
	/// </summary>
	[HttpDelete("storage-config/lowside/{id}")]
	[ProducesResponseType(typeof(DeleteLowsideConfigurationCommandResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(DeleteLowsideConfigurationCommandResponse), StatusCodes.Status404NotFound)]
	[EndpointSummary("Delete a lowside configuration by ID")]
	public async Task<ActionResult<DeleteLowsideConfigurationCommandResponse>> DeleteLowsideConfigurationById([FromRoute] string id, CancellationToken cancellationToken = default)
	{
		// Stops before any delete is attempted if the client has already aborted.
		cancellationToken.ThrowIfCancellationRequested();

		// Only the route id is sent, since a delete needs no body. A missing configuration is
		// reported by the handler and mapped to 404.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new DeleteLowsideConfigurationCommand
		{
			ConfigurationId = id,
		}, cancellationToken), null);
	}

	/// <summary>
	/// Gets a highside storage configuration.
	/// </summary>
	[HttpGet("storage-config/highside")]
	[ProducesResponseType(typeof(GetHighsideStorageConfigQueryResponse), StatusCodes.Status200OK)]
	[EndpointSummary("Get a highside storage configuration by storage ID")]
	public async Task<ActionResult<GetHighsideStorageConfigQueryResponse>> GetHighsideStorageConfigs(CancellationToken cancellationToken = default)
	{
		// The highside actions below mirror the lowside ones in order, guards and dispatch.
		cancellationToken.ThrowIfCancellationRequested();

		// As with lowside, the query carries no filter and the handler chooses what to return.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new GetHighsideStorageConfigQuery(), cancellationToken), null);
	}

	/// <summary>
	/// Add a new highside configuration.
	/// </summary>
	[HttpPost("storage-config/highside")]
	[ProducesResponseType(typeof(AddHighsideConfigurationCommandResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(AddHighsideConfigurationCommandResponse), StatusCodes.Status400BadRequest)]
	[EndpointSummary("Add a highside configuration")]
	public async Task<ActionResult<AddHighsideConfigurationCommandResponse>> AddHighsideConfiguration([FromBody][Required] CreateHighsideConfigurationDto request, CancellationToken cancellationToken = default)
	{
		// Cancellation guard before building the add command.
		cancellationToken.ThrowIfCancellationRequested();

		// The highside create DTO is forwarded unchanged. Invalid input surfaces as the declared
		// 400 through the handler's result.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new AddHighsideConfigurationCommand
		{
			Configuration = request,
		}, cancellationToken), null);
	}

	/// <summary>
	/// Update an existing highside configuration by its ID.
	/// </summary>
	[HttpPut("storage-config/highside/{id}")]
	[ProducesResponseType(typeof(UpdateHighsideConfigurationCommandResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(UpdateHighsideConfigurationCommandResponse), StatusCodes.Status404NotFound)]
	[EndpointSummary("Update a highside configuration by ID")]
	public async Task<ActionResult<UpdateHighsideConfigurationCommandResponse>> UpdateHighsideConfigurationById([FromRoute] string id, [FromBody][Required] UpdateHighsideConfigurationDto request, CancellationToken cancellationToken = default)
	{
		// Cancellation guard before the update command is built.
		cancellationToken.ThrowIfCancellationRequested();

		// The unconstrained route id and the body are sent together. The handler both locates the
		// configuration and applies the update, so a 404 means nothing matched the id.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new UpdateHighsideConfigurationCommand
		{
			ConfigurationId = id,
			Configuration = request,
		}, cancellationToken), null);
	}

	/// <summary>
	/// Delete an existing highside configuration by its ID.
	/// </summary>
	[HttpDelete("storage-config/highside/{id}")]
	[ProducesResponseType(typeof(DeleteHighsideConfigurationCommandResponse), StatusCodes.Status200OK)]
	[ProducesResponseType(typeof(DeleteHighsideConfigurationCommandResponse), StatusCodes.Status404NotFound)]
	[EndpointSummary("Delete a highside configuration by ID")]
	public async Task<ActionResult<DeleteHighsideConfigurationCommandResponse>> DeleteHighsideConfigurationById([FromRoute] string id, CancellationToken cancellationToken = default)
	{
		// Cancellation guard before the delete command is built.
		cancellationToken.ThrowIfCancellationRequested();

		// Only the id is forwarded. The handler's result, including a not-found outcome, becomes
		// the HTTP status through the shared helper.
		return this.ReturnStatusCodesForHandlerResponse(await _mediator.Send(new DeleteHighsideConfigurationCommand
		{
			ConfigurationId = id,
		}, cancellationToken), null);
	}
}
