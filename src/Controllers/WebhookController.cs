/*
 * Receives webhook calls that ask for scans, through two POST routes. The route under hmac/
 * requires the HMAC-only policy, and the other requires the API-key-only policy; ASP.NET Core also
 * requires the class-level administrative policy for both. Each handler passes the route parameter
 * and the body as text to the webhook helper, which returns a scan request and user info or an
 * error. A successful result is then sent through MediatR. Helper internal errors become 500,
 * other helper failures or an unsuccessful scan become 400, and success returns an empty 200.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Asp.Versioning;
using Mddso.Common.Data.Composites;

using Jalridex.Mddso.Api.Helpers.Webhook;
using Jalridex.Mddso.Api.Mediator.Scans.EventScan;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Provides endpoint for allowing external sources call for async or event triggered scan creation. 
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/webhook")]
[Authorize(Policy = AuthorizationConstants.Policy.HasAdministrativePrivileges)]
[Tags(Constants.Webhook.Tags.ManageWebhooks)]
public class WebhookController : ControllerBase
{
    /// <summary>
    /// Builds the scan request and user info from the route parameter and body text, and for the
    /// API-key route from the headers and query, or reports an error.
    /// </summary>
    private readonly IWebhookHelper webhookHelper;
    /// <summary>
    /// Dispatches the prepared scan request to its MediatR handler, whose response carries
    /// OperationSuccessful and ErrorMessage.
    /// </summary>
    private readonly IMediator mediator;
    private readonly ILogger<WebhookController> logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="webhookHelper"><inheritdoc cref="IWebhookHelper" path="/summary"/></param>
    /// <param name="mediator"><inheritdoc cref="IMediator" path="/summary"/></param>
    /// <param name="logger"><inheritdoc cref="ILogger" path="/summary"/></param>
    public WebhookController(IWebhookHelper webhookHelper, IMediator mediator, ILogger<WebhookController> logger)
    {
        this.webhookHelper = webhookHelper;
        this.mediator = mediator;
        this.logger = logger;
    }

    /// <summary>
    /// Handles a scan event triggered by a webhook. Requires a custom header and a body.
    /// </summary>
    /// <response code="200">Scans are successfully created</response>
    /// <response code="400">Bad request</response>
    /// <response code="403">Forbidden</response>
    /// <response code="500">Internal server error</response>
    [HttpPost("hmac/{routeParameter}")]
    [Authorize(Policy = AuthorizationConstants.Policy.HmacOnly)]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [EndpointSummary("Handles a scan event triggered by a webhook. Requires a custom header and a body.")]
    public async Task<IActionResult> HandleNoAuthScanEvent(
        [Required][FromRoute] string routeParameter, 
        [Required][FromBody] object postBody,
        CancellationToken cancellationToken = default)
    {
        // Logs the whole bound body at information level before any check runs.
        logger.LogInformation("HandleNoAuthScanEvent called. routeParameter: {RouteParameter}, postBody: {PostBody}", routeParameter, postBody);

        // Stops before the helper does any work if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();
        // The body is bound as an untyped object, and only its string form is handed on. With
        // [Required] and ApiController validation, a request with no body is answered with 400
        // before this method runs.
        var jsonRequestBody = postBody?.ToString();

        // This call passes no headers or query, so the helper sees only the route parameter and
        // the body.
        var prepareResponse = await webhookHelper.PrepareMediatorScanRequest(routeParameter, jsonRequestBody, cancellationToken);
        // Internal errors are checked first, so a result that is both unsuccessful and internal
        // maps to 500, not 400.
        if (prepareResponse.IsInternalError)
        {
            logger.LogError("HandleNoAuthScanEvent internal error: {ErrorMessage}", prepareResponse.ErrorMessage);
            return StatusCode(StatusCodes.Status500InternalServerError, prepareResponse.ErrorMessage);
        }

        // Even a successful preparation counts as a bad request when the scan request or user info
        // is missing. This keeps null out of the Send call below.
        if (!prepareResponse.Success || prepareResponse.ScanRequest == null || prepareResponse.UserInfo == null)
        {
            logger.LogWarning("HandleNoAuthScanEvent bad request: {ErrorMessage}", prepareResponse.ErrorMessage);
            return BadRequest(prepareResponse.ErrorMessage);
        }

        var scanResponse = await mediator.Send(prepareResponse.ScanRequest, cancellationToken);
        // A scan that the handler reports as unsuccessful is returned as 400 with its message, not
        // as 500.
        if (!scanResponse.OperationSuccessful)
        {
            logger.LogWarning("HandleNoAuthScanEvent scan operation unsuccessful: {ErrorMessage}", scanResponse.ErrorMessage);
            return BadRequest(scanResponse.ErrorMessage);
        }

        logger.LogInformation("HandleNoAuthScanEvent completed successfully.");
        // Success returns an empty 200 with no body.
        return Ok();
    }

    /// <summary>
    /// Handles a scan event triggered by a webhook. Requires a custom body.
    /// </summary>
    /// <response code="200">Scans are successfully created</response>
    /// <response code="400">Bad request</response>
    /// <response code="500">Internal server error</response>
    [HttpPost("{routeParameter}")]
    [Authorize(Policy = AuthorizationConstants.Policy.ApiKeyOnly)]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [EndpointSummary("Handles a scan event triggered by a webhook. Requires a custom body.")]
    public async Task<IActionResult> HandleScanEvent(
        [Required][FromRoute] string routeParameter, 
        [Required][FromBody] object postBody,
        CancellationToken cancellationToken = default)
    {
        logger.LogInformation("HandleScanEvent called. routeParameter: {RouteParameter}, postBody: {PostBody}", routeParameter, postBody);

        var jsonRequestBody = postBody?.ToString();
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike the HMAC route, this call also gives the helper the raw request headers and query
        // string.
        var prepareResponse = await webhookHelper.PrepareMediatorScanRequest(
            routeParameter, 
            jsonRequestBody, 
            cancellationToken, 
            HttpContext.Request.Headers, 
            HttpContext.Request.Query);

        if (prepareResponse.IsInternalError)
        {
            logger.LogError("HandleScanEvent internal error: {ErrorMessage}", prepareResponse.ErrorMessage);
            return StatusCode(StatusCodes.Status500InternalServerError, prepareResponse.ErrorMessage);
        }

        // These are the same null guards as in the HMAC handler, so a change to the helper's
        // result type affects both handlers.
        if (!prepareResponse.Success || prepareResponse.ScanRequest == null || prepareResponse.UserInfo == null)
        {
            logger.LogWarning("HandleScanEvent bad request: {ErrorMessage}", prepareResponse.ErrorMessage);
            return BadRequest(prepareResponse.ErrorMessage);
        }

        var scanResponse = await mediator.Send(prepareResponse.ScanRequest, cancellationToken);
        if (!scanResponse.OperationSuccessful)
        {
            logger.LogWarning("HandleScanEvent scan operation unsuccessful: {ErrorMessage}", scanResponse.ErrorMessage);
            return BadRequest(scanResponse.ErrorMessage);
        }
        
        logger.LogInformation("HandleScanEvent completed successfully.");
        return Ok();
    }
}
