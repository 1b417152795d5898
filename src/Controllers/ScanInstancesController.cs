using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Controller in charge of managing scan instances: scanners, splitters, mergers within the MDSO infrastructure. 
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/scan-instances")]
[Tags("Manage Scan Instances")]
[Authorize(Policy = "HasAdministrativePrivileges")]
public class ScanInstancesController : ControllerBase
{
    private ILogger<ScanInstancesController> _logger;
    private IEventBusService _eventBusService;
    private IScanConfigurationHelper _scanConfigurationHelper;
    private IEventBusTenantProvider _tenantProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScanInstancesController"/> class.
    /// </summary>
    /// <param name="logger">The logger instance used for logging within the controller.</param>
    /// <param name="eventBusService">The event bus service used for event-driven communication.</param>
    /// <param name="scanConfigurationHelper">The helper service for interfacing with the Scan Configuration module.</param>
    /// <param name="tenantProvider">The tenant provider service used to determine the current tenant context.</param>
    public ScanInstancesController(ILogger<ScanInstancesController> logger, IEventBusService eventBusService,
        IScanConfigurationHelper scanConfigurationHelper, IEventBusTenantProvider tenantProvider)
    {
        _logger = logger;
        _eventBusService = eventBusService;
        _scanConfigurationHelper = scanConfigurationHelper;
        _tenantProvider = tenantProvider;
    }

    #region Post

    /// <summary>
    /// Adds a new scan instance.
    /// </summary>
    /// <param name="addScanInstanceDto">The DTO containing the details of the scan instance to be added. This parameter is required.</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>An <see cref="ActionResult{T}"/> indicating the result of the add operation.</returns>
    [HttpPost]
    [ProducesResponseType<AddScanInstanceRpcResponse>(StatusCodes.Status200OK)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status400BadRequest)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status404NotFound)]
    [EndpointSummary("Add a new scan instance")]
    [Authorize(Policy = "HasActiveLicense")]
    public async Task<ActionResult<RpcResponse>> AddScanInstance([FromBody][Required] AddScanInstanceDto addScanInstanceDto, CancellationToken cancellationToken = default)
    {
        // Fails fast if the caller already cancelled, before any lookup or message is sent.
        cancellationToken.ThrowIfCancellationRequested();

        // A new DTO is built from the request fields, so only these five fields reach the event.
        var addScanInstanceEvent = new AddScanInstanceEvent
        {
            TenantId = _tenantProvider.TenantId,
            ScanInstance = new AddScanInstanceDto
            {
                Url = addScanInstanceDto.Url,
                ScanPoolId = addScanInstanceDto.ScanPoolId,
                ApiKey = addScanInstanceDto.ApiKey,
                Timeout = addScanInstanceDto.Timeout,
                ScanInstanceType = addScanInstanceDto.ScanInstanceType,
            },
            UserInfo = this.GetUserInfo(),
        };
        var scanPoolId = addScanInstanceDto.ScanPoolId;
        
        // The check runs before publishing so an unreachable or rejected instance returns 400 and
        // no add event is ever sent; its result is kept to decide, after the add, whether default
        // settings are created.
        var configurationCheck = await _scanConfigurationHelper.ShouldAddDefaultScanConfiguration(scanPoolId, addScanInstanceDto.ApiKey, addScanInstanceDto.Url, cancellationToken);
        if (configurationCheck.Result == IScanConfigurationHelper.ResultType.InvalidScanInstance)
        {
            return BadRequest(new RpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = $"We were unable to add the provided Scan Instance. {configurationCheck.FailureReason}"
            });
        }
        
        var response = await _eventBusService.PublishRpc<AddScanInstanceEvent, AddScanInstanceRpcResponse>(addScanInstanceEvent, cancellationToken);

        _logger.LogInformation("AddScanInstanceEvent successfully sent");
        
        // Default settings are added only after the add event, and without checking its response,
        // so they may be created even when the add reports failure.
        if (configurationCheck.Result == IScanConfigurationHelper.ResultType.Add)
        {
            await _scanConfigurationHelper.AddDefaultScanConfiguration(scanPoolId, this.GetUserInfo(), cancellationToken);
        }

        return response.ToActionResult();
    }
    #endregion
    
    #region Delete

    /// <summary>
    /// Deletes a scan instance.
    /// </summary>
    /// <param name="id">The ID of the scan instance to be deleted. This parameter is required.</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>An <see cref="ActionResult{T}"/> indicating the result of the delete operation.</returns>
    [HttpDelete("{id}")]
    [ProducesResponseType<DeleteScanInstanceRpcResponse>(StatusCodes.Status200OK)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status400BadRequest)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status404NotFound)]
    [EndpointSummary("Delete a scan instance")]
    public async Task<ActionResult<RpcResponse>> DeleteScanInstance([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var deleteScanInstanceEvent = new DeleteScanInstanceEvent
        {
            TenantId = _tenantProvider.TenantId,
            ScanInstanceId = id,
            UserInfo = this.GetUserInfo()
        };
        
        // This must run before the delete event is published, otherwise the instance is gone and
        // the lookup would fail, skipping the settings cleanup for its pool.
        var getScanInstanceResult = await GetSingleScanInstance(id, cancellationToken);

        var response = await _eventBusService.PublishRpc<DeleteScanInstanceEvent, DeleteScanInstanceRpcResponse>(deleteScanInstanceEvent, cancellationToken);
        
        _logger.LogInformation("DeleteScanInstanceEvent successfully sent");

        // The instance is looked up before deletion because its pool id is unknowable afterwards;
        // only a successful lookup (200 with a ScanInstanceDto) triggers the cleanup, so a missing
        // or failed lookup still deletes but leaves pool settings untouched.
        if (getScanInstanceResult.Result is OkObjectResult { Value: ScanInstanceDto oldScanInstance })
        {
            // Cleanup runs regardless of whether the delete itself succeeded, since the delete
            // response is not checked here.
            await _scanConfigurationHelper.DeleteInvalidScanConfigurations(oldScanInstance.ScanPoolId, this.GetUserInfo(), this.GetAuditUser(), cancellationToken);
        }
        
        return response.ToActionResult();
    }
    #endregion
    
    #region Get
    /// <summary>
    /// Retrieves a specific scan instance.
    /// </summary>
    /// <param name="id">The ID of the scan instance to retrieve. This parameter is required.</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>An <see cref="ActionResult{T}"/> indicating the result of the retrieval operation.</returns>
    [HttpGet("{id}")]
    [ProducesResponseType<GetSingleScanInstanceRpcResponse>(StatusCodes.Status200OK)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status400BadRequest)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status404NotFound)]
    [EndpointSummary("Get a scan instance by ID")]
    public async Task<ActionResult<RpcResponse>> GetSingleScanInstance([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await PublishGetSingleScanInstance(id, cancellationToken);
        
        _logger.LogInformation("GetSingleScanInstanceEvent successfully sent");

        // Success without a ScanInstance falls through to the generic mapping rather than
        // returning 200 with a null body; DeleteScanInstance relies on a success here producing an
        // OkObjectResult holding a ScanInstanceDto.
        return response is { Result: RpcResponse.ResultType.Success, ScanInstance: not null }
            ? Ok(response.ScanInstance)
            : response.ToActionResult();
    }
    #endregion

    #region Put
    /// <summary>
    /// Updates an existing scan instance.
    /// </summary>
    /// <param name="id">The ID of the scan instance to be updated. This parameter is required.</param>
    /// <param name="updateScanInstanceDto">The DTO containing the updated details of the scan instance. This parameter is required.</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>An <see cref="ActionResult{T}"/> indicating the result of the update operation.</returns>
    [HttpPut("{id}")]
    [ProducesResponseType<UpdateScanInstanceRpcResponse>(StatusCodes.Status200OK)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status400BadRequest)]
    [ProducesResponseType<RpcResponse>(StatusCodes.Status404NotFound)]
    [EndpointSummary("Update a scan instance")]
    [Authorize(Policy = "HasActiveLicense")]
    public async Task<ActionResult<RpcResponse>> UpdateScanInstance([Required] string id, [FromBody][Required] UpdateScanInstanceDto updateScanInstanceDto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var singleScanInstanceResponse = await PublishGetSingleScanInstance(id, cancellationToken);
        // An unknown id or failed lookup returns the lookup's own result, so no validation, update
        // or settings change happens.
        if (singleScanInstanceResponse is not { Result: RpcResponse.ResultType.Success, ScanInstance: not null })
        {
            return singleScanInstanceResponse.ToActionResult();
        }
        
        var oldScanInstance = singleScanInstanceResponse.ScanInstance;
        var scanPoolId = oldScanInstance.ScanPoolId;
        // An empty or null Url keeps the stored one, but ApiKey falls back only on null, so an
        // empty ApiKey is passed through as the new key. Example: Url "" with ApiKey "" keeps the
        // old Url and sends "".
        var newUrl = string.IsNullOrEmpty(updateScanInstanceDto.Url) ? oldScanInstance.Url : updateScanInstanceDto.Url;
        var newApiKey = updateScanInstanceDto.ApiKey ?? oldScanInstance.ApiKey;
        
        // Validation uses the merged values, not the raw DTO, so a partial update is checked
        // against the key and address the instance will actually have.
        var configurationCheck = await _scanConfigurationHelper.ShouldAddDefaultScanConfiguration(scanPoolId, newApiKey, newUrl, cancellationToken);
        if (configurationCheck.Result == IScanConfigurationHelper.ResultType.InvalidScanInstance)
        {
            return BadRequest(new RpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseMessage = $"We were unable to update the provided Scan Instance: {configurationCheck.FailureReason}"
            });
        }

        var updateScanInstanceEvent = new UpdateScanInstanceEvent
        {
            TenantId = _tenantProvider.TenantId,
            ScanInstanceId = id,
            ScanInstance = updateScanInstanceDto with { ApiKey = newApiKey, Url = newUrl },
            UserInfo = this.GetUserInfo()
        };

        var scanInstanceUpdateResponse = await _eventBusService.PublishRpc<UpdateScanInstanceEvent, UpdateScanInstanceRpcResponse>(updateScanInstanceEvent, cancellationToken);
        
        _logger.LogInformation("{EventName} successfully sent. Scan instance update returned: {Result}", nameof(UpdateScanInstanceEvent), scanInstanceUpdateResponse.Result);
        
        // AddAtUpdate is distinct from AddAtAdd; each endpoint acts only on its own result value
        // and ignores the other.
        if (configurationCheck.Result == IScanConfigurationHelper.ResultType.AddAtUpdate)
        {
            await _scanConfigurationHelper.AddDefaultScanConfiguration(scanPoolId, this.GetUserInfo(), cancellationToken);
        }
        
        // Stale settings are cleaned on every update that passed validation, including when the
        // update response reported failure.
        await _scanConfigurationHelper.DeleteInvalidScanConfigurations(scanPoolId, this.GetUserInfo(), this.GetAuditUser(), cancellationToken);

        return scanInstanceUpdateResponse.ToActionResult();
    }
    
    #endregion

    #region Private Methods

    /// <summary>
    /// Shared by the GET endpoint, UpdateScanInstance and, through GetSingleScanInstance,
    /// DeleteScanInstance, so all three look the instance up with the same tenant and user context.
    /// </summary>
    private Task<GetSingleScanInstanceRpcResponse> PublishGetSingleScanInstance(string id, CancellationToken cancellationToken)
    {
        return _eventBusService.PublishRpc<GetSingleScanInstanceEvent, GetSingleScanInstanceRpcResponse>(
            new GetSingleScanInstanceEvent
            {
                TenantId = _tenantProvider.TenantId,
                SingleScanInstanceFilter = new SingleScanInstanceFilter { ScanInstanceId = id },
                UserInfo = this.GetUserInfo()
            }, cancellationToken);
    }
    
    #endregion
}
