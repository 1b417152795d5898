/*
 * Exposes administrative HTTP endpoints to create, read, update and delete scan pools, and to list
 * the rules that a pool's scan instances share. Add, update and delete build an event stamped with
 * the tenant id from the tenant provider and the caller's user info, then await its reply over the
 * event bus. Reads go through the scan pool helper. Delete first asks the configuration helper to
 * remove leftover scan configurations. The rules endpoint queries each instance in the pool and
 * keeps only rules found on every reachable one.
 */
using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.MdCore;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.CoreRules;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Controllers
{
    /// <summary>
    /// Two routes reach the same actions: the unversioned controller-name route and the versioned
    /// scan-pools route. The class-level policy applies to every action. Add and update also carry
    /// HasActiveLicense, so callers there must satisfy both policies.
    /// </summary>
    [ApiController]
    [Produces("application/json")]
    [ApiVersion("1.0")]
    [Route("api/[controller]")]
    [Route("api/v{version:apiVersion}/scan-pools")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [Tags("Manage Scan Pools")]
    public class ScanPoolsController : ControllerBase
    {
        private readonly ILogger<ScanPoolsController> _logger;
        private readonly IEventBusService _eventBusService;
        private readonly IScanInstanceRulesRetriever _scanInstanceRulesRetriever;
        private readonly IScanPoolHelper _scanPoolHelper;
        private readonly IScanConfigurationHelper _scanConfigurationHelper;
        /// <summary>
        /// Supplies the TenantId placed on every event this controller publishes itself.
        /// </summary>
        private readonly IEventBusTenantProvider _tenantProvider;

        public ScanPoolsController(
            ILogger<ScanPoolsController> logger,
            IEventBusService eventBusService,
            IScanInstanceRulesRetriever scanInstanceRulesRetriever,
            IScanPoolHelper scanPoolHelper,
            IScanConfigurationHelper scanConfigurationHelper,
            IEventBusTenantProvider tenantProvider)
        {
            _logger = logger;
            _eventBusService = eventBusService;
            _scanInstanceRulesRetriever = scanInstanceRulesRetriever;
            _scanPoolHelper = scanPoolHelper;
            _scanConfigurationHelper = scanConfigurationHelper;
            _tenantProvider = tenantProvider;
        }

        /// <summary>
        /// Create a scan pool event
        /// </summary>
        /// <param name="addScanPoolDto">The scan pool object to be added</param>
        [HttpPost]
        [ProducesResponseType(typeof(AddScanPoolRpcResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
        [EndpointSummary("Add a new scan pool")]
        [Authorize(Policy = "HasActiveLicense")]
        public async Task<ActionResult<RpcResponse>> AddScanPool([FromBody, Required] AddScanPoolDto addScanPoolDto, CancellationToken cancellationToken = default)
        {
            // Stops before any bus call if the request was already cancelled, so no event goes out
            // for an aborted request.
            cancellationToken.ThrowIfCancellationRequested();

            // A new DTO is built rather than forwarding the bound one, so only Name and
            // ScanPoolType reach the event.
            var addScanPoolEvent = new AddScanPoolEvent
            {
                TenantId = _tenantProvider.TenantId,
                ScanPool = new AddScanPoolDto
                {
                    Name = addScanPoolDto.Name,
                    ScanPoolType = addScanPoolDto.ScanPoolType
                },
                UserInfo = this.GetUserInfo()
            };

            // Awaits the reply, so the rest of the method runs only after the handler has answered
            // or the token fires.
            var rpcResponse = await _eventBusService.PublishRpc<AddScanPoolEvent, AddScanPoolRpcResponse>(addScanPoolEvent, cancellationToken);

            _logger.LogInformation("AddScanPoolEvent successfully sent");

            // Success needs both a Success result and a non-empty ScanPoolId. A Success reply with
            // an empty id falls through and is returned as a 400 carrying that same reply.
            if (rpcResponse.Result == RpcResponse.ResultType.Success &&
                !string.IsNullOrEmpty(rpcResponse.ScanPoolId))
            {
                return rpcResponse.ToActionResult();
            }

            _logger.LogError("Failed to add scan pool: {_message}", rpcResponse.ResponseMessage);
            return BadRequest(rpcResponse);
        }

        /// <summary>
        /// Delete a scan pool event
        /// </summary>
        /// <param name="id">The scan pool id of the entry to be deleted</param>
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(DeleteScanPoolRpcResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
        [EndpointSummary("Delete a scan pool")]
        public async Task<ActionResult<RpcResponse>> DeleteScanPoolById([Required] string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            //Deleting leftover scan configuration rules in scan instances
            var deleteLeftoverConfigurationRpcResponse = await _scanConfigurationHelper.DeleteLeftoverScanConfigurations(id, this.GetUserInfo(), cancellationToken);
            // The cleanup result is only logged. Its outcome does not stop the delete event below
            // from being published.
            _logger.LogInformation("{_message}", deleteLeftoverConfigurationRpcResponse.ResponseMessage);

            // User info is read again here instead of reusing the earlier call's value.
            var deleteScanPoolEvent = new DeleteScanPoolEvent
            {
                TenantId = _tenantProvider.TenantId,
                ScanPoolId = id,
                UserInfo = this.GetUserInfo()
            };

            var rpcResponse = await _eventBusService.PublishRpc<DeleteScanPoolEvent, DeleteScanPoolRpcResponse>(deleteScanPoolEvent, cancellationToken);

            _logger.LogInformation("DeleteScanPoolEvent successfully sent");

            // Unlike add, only the result type is checked here, not any id in the reply.
            if (rpcResponse.Result == RpcResponse.ResultType.Success)
            {
                return rpcResponse.ToActionResult();
            }

            _logger.LogError("Failed to delete scan pool: {_message}", rpcResponse.ResponseMessage);
            return BadRequest(rpcResponse);
        }

        /// <summary>
        /// Returns the scan pool with the given ID.
        /// </summary>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(GetSingleScanPoolRpcResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
        [EndpointSummary("Get a scan pool by ID")]
        public async Task<ActionResult<RpcResponse>> GetScanPoolById([Required] string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // When the helper returns null, the action answers 404 and the body is that null
            // value.
            var scanPoolDto = await _scanPoolHelper.GetSingleScanPoolRpcResponse(id, true, cancellationToken);

            _logger.LogInformation("GetSingleScanPoolEvent successfully sent");
            return scanPoolDto is not null ? Ok(scanPoolDto) : NotFound(scanPoolDto);
        }

        /// <summary>
        /// Returns all scan pools
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(GetMultipleScanPoolsRpcResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
        [EndpointSummary("Get scan pools")]
        public async Task<ActionResult<RpcResponse>> GetScanPools(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The flag differs from the single-pool lookup; null from the helper gives a 404, as
            // in GetScanPoolById.
            var scanPoolsDto = await _scanPoolHelper.GetMultipleScanPoolRpcResponse(false, cancellationToken);

            _logger.LogInformation("GetMultipleScanPoolsEvent successfully sent");
            return scanPoolsDto is not null ? Ok(scanPoolsDto) : NotFound(scanPoolsDto);
        }

        /// <summary>
        /// Update a scan pool object
        /// </summary>
        /// <param name="id">The scan pool id of the entry to be updated</param>
        /// <param name="updateScanPoolDto">The scan pool object to be updated</param>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(UpdateScanPoolRpcResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status404NotFound)]
        [EndpointSummary("Update an existing scan pool")]
        [Authorize(Policy = "HasActiveLicense")]
        public async Task<ActionResult<RpcResponse>> UpdateScanPool([Required] string id, [FromBody, Required] UpdateScanPoolDto updateScanPoolDto, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The pool id comes from the route and only Name is taken from the body.
            var updateScanPoolEvent = new UpdateScanPoolEvent
            {
                TenantId = _tenantProvider.TenantId,
                ScanPoolId = id,
                ScanPool = new UpdateScanPoolDto
                {
                    Name = updateScanPoolDto.Name
                },
                UserInfo = this.GetUserInfo()
            };

            var rpcResponse = await _eventBusService.PublishRpc<UpdateScanPoolEvent, UpdateScanPoolRpcResponse>(updateScanPoolEvent, cancellationToken);

            _logger.LogInformation("UpdateScanPoolEvent successfully sent");

            // The reply is converted directly, with no success check or error log, unlike add and
            // delete.
            return rpcResponse.ToActionResult();
        }

        /// <summary>
        /// Get all rule files for a given scan pool
        /// </summary>
        /// <param name="id">The scan pool id of the entry which rule files are going to be queried</param>
        [HttpGet("{id}/rules")]
        [ProducesResponseType(typeof(IEnumerable<MdCoreRuleDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
        [EndpointSummary("Get all rules from a scan pool")]
        public async Task<ActionResult<IEnumerable<MdCoreRuleDto>>> GetAllRulesForScanPool([Required] string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A missing pool and a pool with no scan instances both yield 200 with an empty list,
            // not 404.
            var scanPoolDto = await _scanPoolHelper.GetSingleScanPoolRpcResponse(id, false, cancellationToken);

            if (scanPoolDto is null || !scanPoolDto.ScanInstances.Any())
            {
                return Ok(Enumerable.Empty<MdCoreRuleDto>());
            }

            var allRules = new List<IEnumerable<MdCoreRuleDto>>();
            // Instances are queried one after another, each awaited before the next, so total time
            // grows with the number of instances.
            foreach (var scanInstance in scanPoolDto.ScanInstances)
            {
                var rulesResult = await _scanInstanceRulesRetriever.Get(scanInstance.ApiKey, scanInstance.Url, cancellationToken);
                // A failed lookup skips that instance, so it takes no part in the intersection
                // below. The rules shared by the other instances are still returned.
                if (rulesResult.Result != ScanInstanceRulesResult.ResultType.Success)
                {
                    _logger.LogWarning("Skipping rules for unreachable scanInstance at '{Url}' => {Message}",
                        scanInstance.Url, rulesResult.Message);
                    continue;
                }

                // A successful lookup with null Rules counts as an empty rule set. It stays in the
                // intersection, so the final result is empty.
                allRules.Add(rulesResult.Rules ?? Array.Empty<MdCoreRuleDto>());
            }

            // Reached only when every instance failed. A pool where at least one instance answered
            // never gets here.
            if (allRules.Count == 0)
            {
                _logger.LogError("All scan instances in pool '{Id}' are unreachable; cannot retrieve rules.", id);
                return BadRequest(new RpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseMessage = "All scan instances in this scan pool are unreachable."
                });
            }

            // Each rule is keyed by Name plus its user agents sorted and comma-joined, so agent
            // order does not matter. The first list is intersected with each later one. For
            // example, if A has X[b,a] and Y and B has X[a,b], both X keys are "X||a,b", Y is
            // missing from B, and the result is A's X. Returned objects come from the first
            // reachable instance, and IntersectBy drops repeated keys. With one reachable instance
            // Skip(1) is empty, so that list is returned as is, without de-duplication.
            var commonRules = allRules.Skip(1).Aggregate(allRules.First(),
                            (acc, next) => acc.IntersectBy(next.Select(rule => $"{rule.Name}||{string.Join(",", rule.UserAgents.OrderBy(a => a))}"),
                                                            rule => $"{rule.Name}||{string.Join(",", rule.UserAgents.OrderBy(a => a))}"));

            // The intersection is a deferred LINQ query, so it runs only when the response body is
            // serialized.
            return Ok(commonRules);
        }
    }
}
