/*
 * Finds a scan instance by its URL by asking the event bus over RPC for the tenant's scan
 * instances and searching the returned list. GetScanInstances turns any exception into a logged
 * error and a null result. GetScanInstanceByUrl treats that null the same as no match, so both
 * cases end in an InvalidOperationException.
 */
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public class ScanInstanceHelper : IScanInstanceHelper
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<ScanInstanceHelper> _logger;

    public ScanInstanceHelper(
        IEventBusService eventBusService, IEventBusTenantProvider tenantProvider, ILogger<ScanInstanceHelper> logger)
    {
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    public async Task<ScanInstanceDto> GetScanInstanceByUrl(string scanInstanceUrl)
    {
        var scanInstances = await GetScanInstances();
        // Exact, case-sensitive string comparison, and the first match wins. A null list from
        // GetScanInstances yields null here.
        var scanInstance = scanInstances?.Find(x => x.Url == scanInstanceUrl);

        if (scanInstance != null)
        {
            return scanInstance;
        }

        _logger.LogWarning("Scan instance with URL '{ScanInstanceUrl}' not found.", scanInstanceUrl);
        throw new InvalidOperationException($"Scan instance with URL '{scanInstanceUrl}' not found.");
    }

    /// <summary>
    /// GetScanInstanceByUrl passes no token, so the RPC runs with CancellationToken.None.
    /// </summary>
    private async Task<List<ScanInstanceDto>?> GetScanInstances(CancellationToken cancellationToken = default)
    {
        var getScanInstancesEvent = new GetMultipleScanInstancesEvent
        {
            TenantId = _tenantProvider.TenantId, MultipleScanInstancesFilter = new MultipleScanInstancesFilter()
        };

        try
        {
            var response = await _eventBusService.PublishRpc<GetMultipleScanInstancesEvent, GetScanInstancesResponse>(
                getScanInstancesEvent, cancellationToken);

            return response.ScanInstances;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving scan instances: {Message}", ex.Message);
            return null;
        }
    }
}
