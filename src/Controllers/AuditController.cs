/*
 * Serves audit-log queries by turning the query string into one or more filters and sending one
 * RPC per filter over the event bus, under the current tenant. The replies are then merged:
 * entries are concatenated and totals summed from successful replies only, while failures are kept
 * as messages. The merged reply reports Success if at least one filter succeeded. A mix of
 * successes and failures returns 207.
 */
using Asp.Versioning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Dtos.Audit;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Audit;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Models.Audit;

namespace Jalridex.Mddso.Api.Controllers;

[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Audit")]
public class AuditController(
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider) : ControllerBase
{
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider = tenantProvider;

    [HttpGet]
    [ProducesResponseType(typeof(RetrieveLogsRpcResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("List audit events")]
    public async Task<ActionResult<RpcResponse>> EnumerateAuditLogs(
        [FromQuery] AuditFilterDto auditFilterDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Start and Count arrive as strings. If either is not an integer, for example "abc" or
        // empty, the request gets 400 before any RPC is sent.
        if (!int.TryParse(auditFilterDto.Start, out var start) ||
            !int.TryParse(auditFilterDto.Count, out var count))
        {
            return BadRequest(new RpcResponse
            {
                Result = RpcResponse.ResultType.Fail,
                ResponseMessage = "The request is not valid",
            });
        }

        var auditLogFilter = auditFilterDto.ToAuditLogFilters();

        var entries = new List<AuditLogRpcMessage>();
        long totalCount = 0;
        var errors = new List<string>();
        // Filters are queried one after another with the same StartIndex and Count, so paging
        // applies to each filter, not to the merged list.
        foreach (var filter in auditLogFilter)
        {
            var response = await _eventBusService.PublishRpc<RetrieveLogsRpcEvent, RetrieveLogsRpcResponse>(
                new RetrieveLogsRpcEvent
                {
                    TenantId = _tenantProvider.TenantId,
                    StartIndex = start,
                    Count = count,
                    AuditLogFilter = filter
                },
                cancellationToken);

            // A failed reply with no message still counts as a failure, through the empty string.
            if (response.Result != RpcResponse.ResultType.Success)
                errors.Add(response.ResponseMessage ?? string.Empty);
            else
            {
                if (response.Entries is not null)
                    entries.AddRange(response.Entries);
                // A missing TotalCount adds zero.
                totalCount += response.TotalCount.GetValueOrDefault();
            }
        }

        // True when at least one filter succeeded; with 3 filters and 1 failure, 1 < 3 holds. With
        // no filters, 0 < 0 is false, so the reply is Fail with no entries and no message.
        var isSinglePartialSuccess = errors.Count < auditLogFilter.Count;
        // Despite the name, a single failure makes this true.
        var isMultipleFails = errors.Count > 0;
        // Only the last collected error becomes the message, and earlier ones are dropped.
        var rpcResponse = new RetrieveLogsRpcResponse
        {
            Result = isSinglePartialSuccess
                ? RpcResponse.ResultType.Success
                : RpcResponse.ResultType.Fail,
            ResponseMessage = !isMultipleFails ? null : errors[^1],
            Entries = AuditLogMapper.ToEnumVerifiedEntries(entries),
            TotalCount = totalCount
        };
        // Mixed outcome, such as 2 of 3 filters succeeding, gives 207 with the merged entries and
        // the last error.
        if (isSinglePartialSuccess && isMultipleFails)
            return StatusCode(StatusCodes.Status207MultiStatus, rpcResponse);

        // Reached when every filter succeeded or none did, and the reply is mapped by its Result.
        return rpcResponse.ToActionResult();
    }
}
