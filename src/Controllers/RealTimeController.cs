/*
 * Exposes real-time protection management over HTTP by turning each action's route, query and body
 * values into a MediatR message and handing the handler's result to the shared
 * ReturnStatusCodesForHandlerResponse extension, which builds the HTTP response. The controller
 * keeps no state beyond the injected mediator, so actions are independent and may be called in any
 * order. Enable, disable and delete requests carry the caller's user info from GetUserInfo, while
 * the two list queries do not. Access needs the HasAdministrativePrivileges policy on the class
 * and, for every action here, HasActiveLicense too; routes answer both unversioned and under the
 * version 1.0 path.
 */
using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.RTP;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.RTP.Delete;
using Jalridex.Mddso.Api.Mediator.RTP.Disable;
using Jalridex.Mddso.Api.Mediator.RTP.EnableBatched;
using Jalridex.Mddso.Api.Mediator.RTP.GetRealTimeScansForStorage;
using Jalridex.Mddso.Api.Mediator.RTP.GetStoragesWithRealTime;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// REST API controller for the Real-Time Protection module
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Real-Time Protection")]
public class RealTimeController : ControllerBase
{
    /// <summary>
    /// Sole dependency: every action sends its request through it, so the work behind each endpoint
    /// happens in whichever handler MediatR resolves for that request type.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// Dependency Injection constructor
    /// </summary>
    public RealTimeController(IMediator mediator)
    {
        _mediator = mediator;
    }


    /// <summary>
    /// Enable real-time protection for multiple repositories
    /// </summary>
    [HttpPost("{storageId}/enable")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Enable real-time protection for multiple repositories")]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status207MultiStatus)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status409Conflict)]

    public async Task<ActionResult<EnableRealTimeScanningBatchedResponse>> EnableRealTimeScanning(
        [Required] string storageId,
        [FromBody][Required] EnableRealTimeScanningBatchedDto dto, CancellationToken cancellationToken)
    {

        // The route's storageId is combined with the body's connection, repositories and workflow
        // id into one batched request, so a single call covers several repositories of one
        // storage; the 207, 400 and 409 attributes only document responses for the API
        // description.
        var request = new EnableRealTimeScanningBatchedRequest
        {
            StorageId = storageId,
            Connection = dto.Connection,
            Repositories = dto.Repositories,
            WorkflowId = dto.WorkflowId,
            UserInfo = this.GetUserInfo()
        };


        // The request's cancellation token is forwarded so the handler can observe a client
        // disconnect.
        var result = await _mediator.Send(request, cancellationToken);
        // Status code selection is left to the shared extension so all actions map handler
        // outcomes the same way.
        return this.ReturnStatusCodesForHandlerResponse(result);
    }



    /// <summary>
    /// Disable real-time protection for connection
    /// </summary>
    [HttpPatch("{storageId}/disable")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Disable real-time protection for connection")]
    public async Task<ActionResult> DisableRealTimeScanningForStorage([Required] string storageId,
        CancellationToken cancellationToken)
    {
        // RepositoryId is left unset, which is the only difference from the per-repository disable
        // below that sends the same request type.
        var result = await _mediator.Send(
            new DisableRealTimeScanningRequest
            {
                StorageId = storageId,
                UserInfo = this.GetUserInfo()
            }, cancellationToken);
        return this.ReturnStatusCodesForHandlerResponse(result);
    }


    /// <summary>
    /// Disable real-time protection for repository
    /// </summary>
    [HttpPatch("{storageId}/{repositoryId}/disable")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Disable real-time protection for repository")]
    public async Task<ActionResult> DisableRealTimeScanningForRepository([Required] string storageId,
        [Required]string repositoryId,
        CancellationToken cancellationToken)
    {
        // Same request type as the storage-wide disable, additionally scoped by RepositoryId.
        var result = await _mediator.Send(
            new DisableRealTimeScanningRequest
            {
                RepositoryId = repositoryId,
                StorageId = storageId, UserInfo = this.GetUserInfo()
            }, cancellationToken);
        return this.ReturnStatusCodesForHandlerResponse(result);
    }

    /// <summary>
    /// List connections with real-time protection enabled
    /// </summary>
    [HttpGet]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("List connections with real-time protection enabled")]
    public async Task<ActionResult<GetRealTimeScansDto>> GetStoragesWithRealTimeEnabled(
        CancellationToken cancellationToken)
    {
        // The query is sent with no filters and no user info.
        var response = await _mediator.Send(new GetStoragesWithRealtimeQuery(), cancellationToken);

        // The mapping lambda ignores its argument and reads Storages from the captured response,
        // so the DTO is built from the same object passed to the helper.
        return this.ReturnStatusCodesForHandlerResponse(response, _ => new GetRealTimeScansDto
        {
            Storages = response.Storages
        });
    }

    /// <summary>
    /// List ongoing real-time protection scans for connection
    /// </summary>
    [HttpGet("{storageId}")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("List ongoing real-time protection scans for connection")]
    public async Task<ActionResult<GetRealTimeScansForStorageDto>> GetRealTimeScansForStorage(
        [Required] string storageId,
        CancellationToken cancellationToken)
    {
        // Only the storage id is sent; like the other list query it carries no user info.
        var response = await _mediator
            .Send(new GetRealTimeScansForStorageQuery
            {
                StorageId = storageId
            }, cancellationToken);

        // StorageId in the DTO echoes the route value, while scans and scan information come from
        // the captured response.
        return this.ReturnStatusCodesForHandlerResponse(response, _ => new GetRealTimeScansForStorageDto
        {
            StorageId = storageId,
            RealTimeScans = response.Scans,
            ScanInformation = response.ScanInformation
        });
    }


    /// <summary>
    /// Delete real-time scan protection for connection
    /// </summary>
    [HttpDelete("{storageId}")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Delete real-time scan protection for connection")]
    public async Task<ActionResult> DeleteRealTimeScanForStorage([Required] string storageId,
        [FromQuery] bool forceDelete = false,
        CancellationToken cancellationToken = default)
    {
        // forceDelete binds from the query string and is false when absent, e.g. DELETE
        // api/RealTime/abc?forceDelete=true sends true; with RepositoryId unset the request
        // targets the whole storage.
        var result = await _mediator.Send(
            new DeleteRealTimeScanRequest
            {
                StorageId = storageId,
                ForceDelete = forceDelete,
                UserInfo = this.GetUserInfo()
            },
            cancellationToken);

        return this.ReturnStatusCodesForHandlerResponse(result);
    }


    /// <summary>
    /// Delete real-time scan protection for repository
    /// </summary>
    [HttpDelete("{storageId}/{repositoryId}")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Delete real-time scan protection for repository")]
    public async Task<ActionResult> DeleteRealTimeScanForRepository([Required] string storageId,
        [Required]string repositoryId,
        [FromQuery] bool forceDelete = false,
        CancellationToken cancellationToken = default)
    {
        // Adds RepositoryId to the same delete request type, narrowing it to one repository;
        // forceDelete keeps the same false default.
        var result = await _mediator.Send(
            new DeleteRealTimeScanRequest
            {
                StorageId = storageId,
                RepositoryId = repositoryId,
                ForceDelete = forceDelete,
                UserInfo = this.GetUserInfo()
            },
            cancellationToken);

        return this.ReturnStatusCodesForHandlerResponse(result);
    }
}
