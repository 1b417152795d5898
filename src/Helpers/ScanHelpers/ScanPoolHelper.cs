/*
 * Fetches one or all of the tenant's scan pools over event-bus RPC. When sanitize is true, it
 * returns copies whose scan instance API keys are replaced by asterisks. Both methods return null
 * when the RPC result is not Success or carries no pool data, and exceptions from PublishRpc are
 * not caught. The single-pool path copies the whole record with a with expression, while the
 * multi-pool path builds new DTOs from selected fields only.
 */
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.Filters;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public class ScanPoolHelper : IScanPoolHelper
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    
    
    public ScanPoolHelper(IEventBusService eventBusService, IEventBusTenantProvider tenantProvider)
    {
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
    }
    
    public async Task<ScanPoolDto?> GetSingleScanPoolRpcResponse(string id, bool sanitize = false, CancellationToken cancellationToken = default)
    {
        var getScanPoolEvent = new GetSingleScanPoolEvent
        {
            TenantId = _tenantProvider.TenantId, SingleScanPoolFilter = new SingleScanPoolFilter { ScanPoolId = id }
        };

        var response = await _eventBusService.PublishRpc<GetSingleScanPoolEvent, GetSingleScanPoolRpcResponse>(getScanPoolEvent, cancellationToken);

        // A non-success result and a null pool both yield null.
        if (response.Result != RpcResponse.ResultType.Success || response.ScanPool == null)
        {
            return null;
        }
        
        if (!sanitize)
        {
            return response.ScanPool;
        }

        // The with expression makes a shallow copy, so the response's pool is left untouched and
        // the masked instances are attached only to the copy.
        var sanitizedScanPool = response.ScanPool with { };
            
        // we don't want to send the API key to the client so we replace it with a lot of "*"
        var scanInstance = new List<ScanInstanceDto>();
        // Each key becomes asterisks of the same length, so an 8-character key gives "********"
        // and a null key gives an empty string.
        scanInstance.AddRange(response.ScanPool.ScanInstances.Select(instance => instance with    
        {    
            ApiKey = new string('*', instance.ApiKey?.Length ?? 0)
        }));
        sanitizedScanPool = sanitizedScanPool with { ScanInstances = scanInstance.AsReadOnly() };

        return sanitizedScanPool;
    }


    public async Task<IEnumerable<ScanPoolDto>?> GetMultipleScanPoolRpcResponse(bool sanitize = false, CancellationToken cancellationToken = default)
    {
        var getMultipleScanPoolEvent = new GetMultipleScanPoolsEvent() { TenantId = _tenantProvider.TenantId};

        var response = await _eventBusService.PublishRpc<GetMultipleScanPoolsEvent, GetMultipleScanPoolsRpcResponse>(
            getMultipleScanPoolEvent, cancellationToken);

        if (response.Result != RpcResponse.ResultType.Success || response.ScanPools == null)
        {
            return null;
        }
        
        if (!sanitize)
        {
            return response.ScanPools;
        }

        // Select is lazy, so the masked pools are built each time the returned sequence is
        // enumerated, not here.
        var sanitizedScanPools = response.ScanPools.Select(scanPool =>
        {
            // Only Id, Name, ScanPoolType and IsDefault are copied. Any other ScanPoolDto members
            // keep their defaults in the sanitized result.
            var sanitizedScanPool = new ScanPoolDto
            {
                Id = scanPool.Id,
                Name = scanPool.Name,
                ScanPoolType = scanPool.ScanPoolType,
                IsDefault = scanPool.IsDefault,
                ScanInstances = []
            };

            var scanInstance = new List<ScanInstanceDto>();
            // Instances are rebuilt field by field from Id, ScanPoolId, Url, Timeout and the
            // masked key. No other instance members are carried over.
            scanInstance.AddRange(scanPool.ScanInstances.Select(instance => new ScanInstanceDto
            {
                Id = instance.Id,
                ScanPoolId = instance.ScanPoolId,
                Url = instance.Url,
                ApiKey = new string('*', instance.ApiKey?.Length ?? 0),
                Timeout = instance.Timeout
            }));
            
            sanitizedScanPool = sanitizedScanPool with { ScanInstances = scanInstance.AsReadOnly() };
            return sanitizedScanPool;
        });

        return sanitizedScanPools;
    }
}
