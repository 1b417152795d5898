/*
 * Serves CRUD endpoints for global label keys, sending each request through the mediator and
 * mapping the handler's ResultType to an HTTP response. Add and update first check the value type
 * against a fixed allow-list and answer 400 with an Error response when it fails, so such requests
 * never reach a handler. Success maps to 200, 201 or 204 depending on the action, NotFound to 404
 * and Error to 400. Any other result becomes a Problem response carrying the handler's message.
 */
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.AddGlobalLabelKey;
using Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.DeleteGlobalLabelKey;
using Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.GetGlobalLabelKeys;
using Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.UpdateGlobalLabelKey;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Models.Labels;
using System.Net.Mime;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// The unversioned route uses the [controller] token and becomes api/GlobalLabelKeys, while the
/// versioned route is spelled out as global-label-keys, so the two paths differ in more than the
/// version segment.
/// </summary>
[ApiController]
[Produces(MediaTypeNames.Application.Json)]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/global-label-keys")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Global Label Keys")]
public class GlobalLabelKeysController(IMediator mediator) : ControllerBase
{
    /// <summary>
    /// This is the allow-list for label value types, and it also supplies the "Allowed values are"
    /// text in the 400 message.
    /// </summary>
    private static readonly string[] ValidValueTypes = ["Text", "Date", "Dropdown"];

    /// <summary>
    /// Besides the class-wide admin policy, listing also needs an active license; the write actions
    /// below restate only the admin policy.
    /// </summary>
    [HttpGet]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Returns all global label keys")]
    public async Task<ActionResult<GetGlobalLabelKeysQueryResponse>> GetGlobalLabelKeys(CancellationToken cancellationToken = default)
    {
        GetGlobalLabelKeysQueryRequest request = new();
        GetGlobalLabelKeysQueryResponse rslt =
            await mediator.Send(request, cancellationToken);

        // Only Success and the fallback are mapped here, so a NotFound or Error result from the
        // handler also comes back as a Problem response.
        return rslt.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(rslt),
            _ => Problem(rslt.ResponseMessage),
        };
    }

    [HttpPost]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Adds a new global label key")]
    public async Task<ActionResult<AddGlobalLabelKeyCommandResponse>> AddGlobalLabelKey(
        [FromBody] GlobalLabelKeyRequest request,
        CancellationToken cancellationToken = default)
    {
        // The match ignores case, so "dropdown" passes, but the request is forwarded unchanged and
        // the handler receives the original casing.
        if (!IsValidValueType(request.ValueType))
        {
            return BadRequest(new AddGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = $"Invalid value type: {request.ValueType}. Allowed values are: {string.Join(", ", ValidValueTypes)}"
            });
        }

        AddGlobalLabelKeyCommandRequest command = new()
        {
            KeyRequest = request
        };

        AddGlobalLabelKeyCommandResponse rslt =
            await mediator.Send(command, cancellationToken);

        // The Location header points at GetGlobalLabelKeys without route values, so it names the
        // whole list and not the newly created key.
        return rslt.Result switch
        {
            HandlerResponse.ResultType.Success => CreatedAtAction(
                actionName: nameof(GetGlobalLabelKeys),
                value: rslt),
            HandlerResponse.ResultType.Error => BadRequest(rslt),
            _ => Problem(rslt.ResponseMessage)
        };
    }

    [HttpPut("{id}")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Updates an global label key")]
    public async Task<ActionResult<UpdateGlobalLabelKeyCommandResponse>> UpdateGlobalLabelKey(
        [FromRoute] string id,
        [FromBody] GlobalLabelKeyRequest request,
        CancellationToken cancellationToken = default)
    {
        // This is the same check as for add, and it runs before the id is looked up, so a bad
        // value type gives 400 even for an unknown id.
        if (!IsValidValueType(request.ValueType))
        {
            return BadRequest(new UpdateGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = $"Invalid value type: {request.ValueType}. Allowed values are: {string.Join(", ", ValidValueTypes)}"
            });
        }

        UpdateGlobalLabelKeyCommandRequest command = new()
        {
            Id = id,
            KeyRequest = request
        };

        UpdateGlobalLabelKeyCommandResponse rslt =
            await mediator.Send(command, cancellationToken);

        return rslt.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(rslt),
            HandlerResponse.ResultType.NotFound => NotFound(rslt),
            HandlerResponse.ResultType.Error => BadRequest(rslt),
            _ => Problem(rslt.ResponseMessage)
        };
    }

    [HttpDelete("{id}")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [EndpointSummary("Deletes an global label key")]
    public async Task<ActionResult<DeleteGlobalLabelKeyCommandResponse>> DeleteGlobalLabelKey(
        [FromRoute] string id,
        CancellationToken cancellationToken = default)
    {
        DeleteGlobalLabelKeyCommandRequest request = new() { Id = id };

        DeleteGlobalLabelKeyCommandResponse rslt =
            await mediator.Send(request, cancellationToken);

        // A successful delete returns 204 with no body, and the handler's response is dropped.
        return rslt.Result switch
        {
            HandlerResponse.ResultType.Success => NoContent(),
            HandlerResponse.ResultType.NotFound => NotFound(rslt),
            HandlerResponse.ResultType.Error => BadRequest(rslt),
            _ => Problem(rslt.ResponseMessage)
        };
    }

    /// <summary>
    /// Enumerable.Contains is given the OrdinalIgnoreCase comparer, so a null value matches no
    /// entry and returns false, which leads to 400.
    /// </summary>
    private static bool IsValidValueType(string valueType)
    {
        return ValidValueTypes.Contains(valueType, StringComparer.OrdinalIgnoreCase);
    }
}
