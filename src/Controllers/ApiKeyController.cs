/*
 * Exposes admin endpoints that generate, look up, add, update and delete API keys by sending a
 * request object through MediatR and turning the handler's result enum into an HTTP reply. Add,
 * update and delete also write an audit entry after the handler returns and before the reply is
 * built. That entry names the calling user and holds either a fixed success text or the handler's
 * own message. Generate and lookup write no audit entry. Success maps to 200, most failures to
 * 400, and a missing key on lookup also returns 200.
 */
using System.ComponentModel;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator.ApiKey.AddApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.DeleteApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.GenerateApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKeyId;
using Jalridex.Mddso.Api.Mediator.ApiKey.UpdateApiKey;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Logging;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// The class-level policy applies to every action, and the method-level attributes add
/// HasActiveLicense. ASP.NET Core requires every stacked policy to pass, so each action needs both.
/// </summary>
[ApiController]
[Produces("application/json")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
public sealed class ApiKeyController(IMediator mediator, IAuditLogger auditLogger) : ControllerBase
{
    /// <summary>
    /// Dispatches each request to its handler; the controller holds no other state besides the
    /// audit logger.
    /// </summary>
    private readonly IMediator _mediator = mediator;
    private readonly IAuditLogger _auditLogger = auditLogger;

    /// <summary>
    /// IgnoreApi hides this action, like every action here, from the API description, but it stays
    /// routable.
    /// </summary>
    [HttpGet("generate")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Authorize(Policy = "HasActiveLicense")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<GenerateApiKeyCommandResponse>> GenerateApiKey(
        CancellationToken cancellationToken = default
    )
    {
        // Stops early if the client has already aborted, before any handler work starts.
        cancellationToken.ThrowIfCancellationRequested();

        // The request carries no input, so generating the key is left wholly to the handler.
        var response = await _mediator.Send(new GenerateApiKeyCommandRequest(), cancellationToken);

        // Any result value not listed here throws instead of producing a reply, so a new result
        // kind needs its own arm.
        return response.Result switch
        {
            GenerateApiKeyCommandResponse.ResultType.Success => Ok(response),
            GenerateApiKeyCommandResponse.ResultType.FailedGenerateApiKey => BadRequest(response),
            _ => throw new InvalidEnumArgumentException(nameof(response.Result), (int)response.Result, typeof(Mediator.HandlerResponse.ResultType))
        };
    }

    /// <summary>
    /// The userId route segment is passed through unchecked; the handler reports InvalidUserId when
    /// it rejects it.
    /// </summary>
    [HttpGet("{userId}")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Authorize(Policy = "HasActiveLicense")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<GetApiKeyIdCommandResponse>> GetApiKeyIdByUserId(
        string userId,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await _mediator.Send(new GetApiKeyIdCommandRequest { UserId = userId }, cancellationToken);

        // A missing key is not an error here: ApiKeyIdNotFound returns 200 with the response, so
        // callers must read Result to tell it apart from Success.
        return response.Result switch
        {
            GetApiKeyIdCommandResponse.ResultType.Success => Ok(response),
            GetApiKeyIdCommandResponse.ResultType.InvalidUserId => BadRequest(response),
            GetApiKeyIdCommandResponse.ResultType.ApiKeyIdNotFound => Ok(response),
            _ => throw new InvalidEnumArgumentException(nameof(response.Result), (int)response.Result, typeof(Mediator.HandlerResponse.ResultType))
        };
    }

    [HttpPost]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Authorize(Policy = "HasActiveLicense")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<AddApiKeyCommandResponse>> AddApiKey(
        [FromBody] AddApiKeyCommandRequest addApiKeyCommandRequest,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The body goes to the handler as it is. The ApiController attribute already answers 400
        // on invalid model state before this action runs.
        var addApiKeyCommandResponse = await _mediator.Send(addApiKeyCommandRequest, cancellationToken);

        // Only UserName is used from this, as the actor recorded in the audit entry.
        var userInfo = this.GetUserInfo();
        // Success logs at Information with a fixed text. Every other result logs at Error with the
        // handler's own message; for example, FailedUserNotFound records whatever text the handler
        // set.
        var (logLevel, responseMessage) = addApiKeyCommandResponse.Result switch
        {
            AddApiKeyCommandResponse.ResultType.Success => (LogLevel.Information, "Api key was added."),
            _ => (LogLevel.Error, addApiKeyCommandResponse.ResponseMessage)
        };

        // Written before the HTTP mapping below, so the entry exists even when the result then
        // falls into the throwing default arm.
        await _auditLogger.Log(logLevel, LogType.ApiKeyAdded, userInfo.UserName,
           responseMessage,
            cancellationToken
        );

        return addApiKeyCommandResponse.Result switch
        {
            AddApiKeyCommandResponse.ResultType.Success => Ok(addApiKeyCommandResponse),
            AddApiKeyCommandResponse.ResultType.FailedUserNotFound => BadRequest(addApiKeyCommandResponse),
            AddApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists => BadRequest(addApiKeyCommandResponse),
            AddApiKeyCommandResponse.ResultType.FailedToAddApiKey => BadRequest(addApiKeyCommandResponse),
            _ => throw new InvalidEnumArgumentException(nameof(addApiKeyCommandResponse.Result), (int)addApiKeyCommandResponse.Result, typeof(Mediator.HandlerResponse.ResultType))
        };
    }

    [HttpPut]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Authorize(Policy = "HasActiveLicense")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<UpdateApiKeyCommandResponse>> UpdateApiKey(
        [FromBody] UpdateApiKeyCommandRequest updateApiKeyCommandRequest,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        var updateApiKeyCommandResponse = await _mediator.Send(updateApiKeyCommandRequest, cancellationToken);

        var userInfo = this.GetUserInfo();
        // Same audit-then-map order as in AddApiKey, recorded under ApiKeyUpdated.
        var (logLevel, responseMessage) = updateApiKeyCommandResponse.Result switch
        {
            UpdateApiKeyCommandResponse.ResultType.Success => (LogLevel.Information, "Api key was updated."),
            _ => (LogLevel.Error, updateApiKeyCommandResponse.ResponseMessage)
        };

        await _auditLogger.Log(logLevel, LogType.ApiKeyUpdated, userInfo.UserName,
            responseMessage,
            cancellationToken
        );
        // Not-found, duplicate-key and generic update failures all map to 400, and only Result
        // tells them apart.
        return updateApiKeyCommandResponse.Result switch
        {
            UpdateApiKeyCommandResponse.ResultType.Success => Ok(updateApiKeyCommandResponse),
            UpdateApiKeyCommandResponse.ResultType.FailedApiKeyNotFound => BadRequest(updateApiKeyCommandResponse),
            UpdateApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists => BadRequest(updateApiKeyCommandResponse),
            UpdateApiKeyCommandResponse.ResultType.FailedToUpdateApiKey => BadRequest(updateApiKeyCommandResponse),
            _ => throw new InvalidEnumArgumentException(nameof(updateApiKeyCommandResponse.Result), (int)updateApiKeyCommandResponse.Result, typeof(Mediator.HandlerResponse.ResultType))
        };
    }

    /// <summary>
    /// Unlike the other actions, the token has no default value, but ASP.NET Core still binds it to
    /// the request's abort token.
    /// </summary>
    [HttpDelete("{id}")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Authorize(Policy = "HasActiveLicense")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<DeleteApiKeyCommandResponse>> DeleteApiKey(
        string id,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The route id is wrapped unchanged into the delete request.
        var deletedApiKeyCommandResponse = await _mediator.Send(
           new DeleteApiKeyCommandRequest { Id = id },
            cancellationToken
        );

        var userInfo = this.GetUserInfo();
        var (logLevel, responseMessage) = deletedApiKeyCommandResponse.Result switch
        {
            DeleteApiKeyCommandResponse.ResultType.Success => (LogLevel.Information, "Api key was deleted."),
            _ => (LogLevel.Error, deletedApiKeyCommandResponse.ResponseMessage)
        };

        // Audited under ApiKeyDeleted whether or not the delete succeeded.
        await _auditLogger.Log(logLevel, LogType.ApiKeyDeleted, userInfo.UserName,
           responseMessage,
            cancellationToken
        );
        return deletedApiKeyCommandResponse.Result switch
        {
            DeleteApiKeyCommandResponse.ResultType.Success => Ok(deletedApiKeyCommandResponse),
            DeleteApiKeyCommandResponse.ResultType.FailedApiKeyNotFound => BadRequest(deletedApiKeyCommandResponse),
            DeleteApiKeyCommandResponse.ResultType.FailedToDeleteApiKey => BadRequest(deletedApiKeyCommandResponse),
            _ => throw new InvalidEnumArgumentException(nameof(deletedApiKeyCommandResponse.Result), (int)deletedApiKeyCommandResponse.Result, typeof(Mediator.HandlerResponse.ResultType))
        };
    }
}
