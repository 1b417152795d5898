/*
 * Exposes admin-only HTTP endpoints that create, read, update and delete scan configurations by
 * sending RPC events over an event bus and turning the replies into HTTP results. Some endpoints
 * build the event themselves with the tenant id from the tenant provider and publish it through
 * the event bus service. Others go through the scan configuration helper, which also supplies the
 * composite-key and rule comparisons. The add endpoint makes several calls in a row: it lists
 * everything, then either updates and re-reads by id, or adds and lists again, so its result
 * depends on the order and success of those calls.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Filter;
using Jalridex.Mddso.Api.EventBus.Events.Filter.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.Filters;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool;
using Jalridex.Mddso.Api.Extensions;

using Jalridex.Mddso.Api.Helpers.ScanHelpers;

using System.ComponentModel.DataAnnotations;

using Jalridex.Mddso.Api.Dtos.ScanConfiguration;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Controllers
{
    /// <summary>
    /// Both route templates map to the same actions, so every endpoint is reachable with and
    /// without the version segment. The authorization policy on the class applies to every action
    /// below.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Produces("application/json")]
    [Route("api/[controller]")]
    [Route("api/v{version:apiVersion}/scan-configurations")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Tags("Manage Scan Configurations")]
    public class ScanConfigurationsController(
        ILogger<ScanConfigurationsController> logger,
        IEventBusService eventBusService,
        IScanConfigurationHelper scanConfigurationHelper,
        jalridex.mdss.eventbus.common.IEventBusTenantProvider tenantProvider) : ControllerBase
    {
        /// <summary>
        /// The four fields hold the primary-constructor arguments and are the only state the
        /// controller keeps. Each request gets its own controller instance, so nothing is shared
        /// between calls through these fields.
        /// </summary>
        private ILogger<ScanConfigurationsController> logger = logger;

        private IEventBusService eventBusService = eventBusService;

        private IScanConfigurationHelper scanConfigurationHelper = scanConfigurationHelper;

        private IEventBusTenantProvider tenantProvider = tenantProvider;

        /// <summary>
        /// Adds a new scan configuration or returns existing configuration with same composite key (Name, ScanPoolId, UserAgent). If a configuration with the same composite key exists but rules differ, updates the configuration's rules.
        /// </summary>
        /// <returns>The created or existing scan configuration</returns>
        [HttpPost]
        [ProducesResponseType(typeof(ScanConfigurationDto), 200)]
        [ProducesResponseType(typeof(RpcResponse), 400)]
        [ProducesResponseType(typeof(RpcResponse), 502)]
        [EndpointSummary("Add a scan configuration")]
        public async Task<ActionResult> AddScanConfiguration([FromBody, Required] AddScanConfigurationDto request, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before any bus traffic, so a request already cancelled never
            // publishes an event.
            cancellationToken.ThrowIfCancellationRequested();

            // Check if a scan configuration with the same composite key already exists
            var getAllResponse = await scanConfigurationHelper.PublishGetAllScanConfigurationsAsync(cancellationToken);

            // A failed reply and a successful reply with a null list both give 502, because
            // without the list the duplicate check below cannot run.
            if (getAllResponse.Result != RpcResponse.ResultType.Success || getAllResponse.ScanConfigurations == null)
            {
                return StatusCode(StatusCodes.Status502BadGateway, new RpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseMessage = "Failed to retrieve scan configurations."
                });
            }

            // The helper decides whether the name, pool id and user agent match. If several stored
            // entries match, only the first in list order is used.
            var existingConfig = getAllResponse.ScanConfigurations.FirstOrDefault(c => scanConfigurationHelper.HasSameCompositeKey(c, request));

            // A match means no new entry is added. The request either returns the match as is or
            // rewrites it in place under its existing id.
            if (existingConfig != null)
            {
                // Scan configuration has same composite key as existing config
                // Compare rules: if different, try to update configuration rules
                if (scanConfigurationHelper.RulesAreEqual(existingConfig.Rules, request.Rules))
                {
                    // Rules are the same - return existing
                    return Ok(existingConfig);
                }

                // Rules are different - update configuration rules to match the request
                var updateResponse = await scanConfigurationHelper.PublishUpdateScanConfigurationAsync(
                    existingConfig.Id,
                    new EventBus.Events.ScanConfiguration.UpdateScanConfigurationEventDto
                    {
                        Name = request.Name,
                        ScanPoolId = request.ScanPoolId,
                        Rules = request.Rules,
                        UserAgent = request.UserAgent
                    },
                    this.GetUserInfo(),
                    cancellationToken);

                // On failure the bus message is passed through when present, otherwise the fixed
                // text is used, and the status is always 502.
                if (updateResponse.Result != RpcResponse.ResultType.Success)
                {
                    return StatusCode(StatusCodes.Status502BadGateway, new RpcResponse
                    {
                        Result = RpcResponse.ResultType.Error,
                        ResponseMessage = updateResponse.ResponseMessage ?? "Failed to update scan configuration."
                    });
                }

                // Fetch the updated configuration
                var getResponse = await scanConfigurationHelper.PublishGetSingleScanConfigurationByIdAsync(existingConfig.Id, cancellationToken);

                // The entry is read again by id so the reply shows the stored state after the
                // update rather than the request body. The reply itself is null-checked here,
                // unlike the list reply above.
                if (getResponse != null && getResponse.Result == RpcResponse.ResultType.Success && getResponse.ScanConfiguration != null)
                {
                    // For example, if only the rules changed, this returns the stored entry with
                    // its original id and the new rules.
                    return Ok(getResponse.ScanConfiguration);
                }

                // Fallback: return existing config if fetch fails (shouldn't happen but be defensive)
                return Ok(existingConfig);
            }

            // Create new scan configuration
            var addResponse = await scanConfigurationHelper.PublishAddScanConfigurationAsync(
                new EventBus.Events.ScanConfiguration.AddScanConfigurationEventDto
                {
                    Name = request.Name,
                    ScanPoolId = request.ScanPoolId,
                    Rules = request.Rules,
                    UserAgent = request.UserAgent,
                    ScanProcessFlow = jalridex.mdss.core.infrastructure.ScanProcessFlowDto.Default,
                    Filters = new jalridex.mdss.core.infrastructure.AddFiltersDto()
                },
                this.GetUserInfo(),
                cancellationToken);

            // A failed add gives 502 with the bus message or the fixed fallback text, the same as
            // the update branch.
            if (addResponse.Result != RpcResponse.ResultType.Success)
            {
                return StatusCode(StatusCodes.Status502BadGateway, new RpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseMessage = addResponse.ResponseMessage ?? "Failed to add scan configuration."
                });
            }

            // The new entry is found by listing again and matching on the composite key, not
            // through the add reply. If another entry already shares that key, the first match in
            // the list is returned.
            var getAllResponse2 = await scanConfigurationHelper.PublishGetAllScanConfigurationsAsync(cancellationToken);

            if (getAllResponse2 != null && getAllResponse2.Result == RpcResponse.ResultType.Success && getAllResponse2.ScanConfigurations != null)
            {
                var createdConfig = getAllResponse2.ScanConfigurations.FirstOrDefault(c => scanConfigurationHelper.HasSameCompositeKey(c, request));

                if (createdConfig != null)
                {
                    // On this path the body is a configuration object, the same shape as the
                    // existing-entry and update paths.
                    return Ok(createdConfig);
                }
            }

            // Reached when the second list call fails, returns no list, or has no matching entry.
            // The add already succeeded, so the status is still 200, but the body is an
            // RpcResponse rather than a configuration.
            return Ok(new RpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                ResponseMessage = "Scan configuration created."
            });
        }

        /// <summary>
        /// Updates an existing scan configuration
        /// </summary>
        /// <returns>The update response</returns>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(UpdateScanConfigurationResponse), 200)]
        [ProducesResponseType(typeof(RpcResponse), 400)]
        [ProducesResponseType(typeof(RpcResponse), 404)]
        [EndpointSummary("Update a scan configuration")]
        public async Task<ActionResult<RpcResponse>> UpdateScanConfiguration([Required] string id, [FromBody, Required] UpdateScanConfigurationDto scanConfigurationDto, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The id comes only from the route and the tenant only from the provider, so the body
            // cannot retarget the update to another entry or tenant. This endpoint publishes
            // directly and does not check composite keys against other entries.
            var updateScanConfigurationEvent = new UpdateScanConfigurationEvent
            {
                TenantId = tenantProvider.TenantId,
                ScanConfigurationId = id,
                ScanConfiguration = new EventBus.Events.ScanConfiguration.UpdateScanConfigurationEventDto
                {
                    Name = scanConfigurationDto.Name,
                    ScanPoolId = scanConfigurationDto.ScanPoolId,
                    Rules = scanConfigurationDto.Rules,
                    UserAgent = scanConfigurationDto.UserAgent,
                },
                UserInfo = this.GetUserInfo()
            };

            // ToActionResult turns the reply's result into the HTTP status. The attributes list
            // 200, 400 and 404 as the expected outcomes.
            var response = await eventBusService.PublishRpc<UpdateScanConfigurationEvent, UpdateScanConfigurationResponse>(updateScanConfigurationEvent, cancellationToken);

            // This runs once the reply has been awaited, whatever its result.
            this.logger.LogInformation("UpdateWorkflowEvent successfully sent");
            return response.ToActionResult();
        }

        /// <summary>
        /// Deletes a scan configuration by ScanConfigurationId.
        /// </summary>
        /// <returns>The delete response</returns>
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(DeleteScanConfigurationResponse), 200)]
        [ProducesResponseType(typeof(RpcResponse), 400)]
        [ProducesResponseType(typeof(RpcResponse), 404)]
        [EndpointSummary("Delete a scan configuration")]
        public async Task<ActionResult<RpcResponse>> DeleteScanConfigurationById([Required] string id, CancellationToken cancellationToken = default)
        {
            // Like the other endpoints, this returns early if cancellation is already requested.
            cancellationToken.ThrowIfCancellationRequested();

            // The helper gives the bus reply; its result is mapped to the status here.
            var response = await scanConfigurationHelper.DeleteSingleScanConfiguration(id, this.GetUserInfo(), cancellationToken);

            // The whole reply object is returned, not just a configuration, whatever the outcome.
            return response.ToActionResult();
        }

        /// <summary>
        /// Retrieves a single scan configuration.
        /// </summary>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(GetSingleScanConfigurationResponse), 200)]
        [ProducesResponseType(typeof(RpcResponse), 400)]
        [ProducesResponseType(typeof(RpcResponse), 404)]
        [EndpointSummary("Get a scan configuration by ID")]
        public async Task<ActionResult<RpcResponse>> GetScanConfigurationById([Required] string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The filter sets only the configuration id and the tenant id, so lookup is scoped to
            // the current tenant.
            var getSingleConfigurationEvent = new GetSingleScanConfigurationEvent
            {
                TenantId = this.tenantProvider.TenantId,
                SingleScanConfigurationFilter = new SingleScanConfigurationFilter
                {
                    ScanConfigurationId = id
                }
            };

            var response = await this.eventBusService.PublishRpc<GetSingleScanConfigurationEvent, GetSingleScanConfigurationResponse>(getSingleConfigurationEvent, cancellationToken);

            this.logger.LogInformation("GetSingleWorkflowEvent successfully sent");

            // Only a success that carries a configuration is unwrapped to the bare configuration.
            // Failures, and a success with a null configuration, go through ToActionResult with
            // the full reply.
            var result = response.Result == RpcResponse.ResultType.Success && response.ScanConfiguration != null
                ? (ActionResult<RpcResponse>)Ok(response.ScanConfiguration)
                : response.ToActionResult();

            return result;
        }

        /// <summary>
        /// Retrieves all scan configurations
        /// </summary>
        /// <returns>List of available scan configurations</returns>
        [HttpGet]
        [ProducesResponseType(typeof(GetMultipleScanConfigurationResponse), 200)]
        [ProducesResponseType(typeof(RpcResponse), 400)]
        [ProducesResponseType(typeof(RpcResponse), 404)]
        [EndpointSummary("Get all scan configurations")]
        public async Task<ActionResult<RpcResponse>> GetScanConfigurations(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The filter is created with no criteria set, so the query is limited only by the
            // tenant id.
            var getAllScanConfigurationEvent = new GetMultipleScanConfigurationsEvent
            {
                TenantId = this.tenantProvider.TenantId,
                MultipleScanConfigurationsFilter = new MultipleScanConfigurationsFilter()
            };

            var response = await this.eventBusService.PublishRpc<GetMultipleScanConfigurationsEvent, GetMultipleScanConfigurationResponse>(getAllScanConfigurationEvent, cancellationToken);

            this.logger.LogInformation("GetMultipleWorkflowsEvent successfully sent");

            // A success with a non-null list returns just the list, so an empty list gives 200
            // with an empty array. Otherwise the full reply is mapped to a status.
            var result = response.Result == RpcResponse.ResultType.Success && response.ScanConfigurations != null
                ? (ActionResult<RpcResponse>)Ok(response.ScanConfigurations)
                : response.ToActionResult();

            return result;
        }

        /// <summary>
        /// Retrieves scan configurations by ScanPoolId.
        /// </summary>
        [HttpGet("scan-pools/{id}")]
        [ProducesResponseType(typeof(GetMultipleScanConfigurationResponse), 200)]
        [ProducesResponseType(typeof(ActionResult), 400)]
        [EndpointSummary("Get all scan configurations by scan pool ID")]
        public async Task<ActionResult<RpcResponse>> GetAllScanConfigurationsByScanPoolId([Required] string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The helper builds and publishes the request for the given pool id and returns the
            // bus reply.
            var response = await scanConfigurationHelper.GetScanConfigurationResponse(id, cancellationToken);

            this.logger.LogInformation("GetMultipleWorkflowsEvent successfully sent");
            var scanConfigurations = response.ScanConfigurations;

            // Only the list is null-checked here, not the result code. Any reply that carries a
            // list, even a non-success one, gives 200 with that list. A reply without a list falls
            // back to ToActionResult.
            var result = scanConfigurations != null
                ? (ActionResult<RpcResponse>)Ok(scanConfigurations)
                : response.ToActionResult();

            return result;
        }
    }
}
