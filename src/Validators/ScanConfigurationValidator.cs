/*
 * Checks whether a scan configuration id exists by sending a single-configuration RPC request over
 * the event bus, scoped to the tenant reported by the tenant provider. The result is true when the
 * response carries a configuration and false when it does not. No other field of the response is
 * examined.
 */
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.Filters;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Validators;

public class ScanConfigurationValidator : IScanConfigurationValidator
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;

    public ScanConfigurationValidator(
        IEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider)
    {
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
    }

    public async Task<bool> Validate(string scanConfigurationId, CancellationToken cancellationToken)
    {
        // A request that is already cancelled throws here, before anything is published.
        cancellationToken.ThrowIfCancellationRequested();

        var rpcRequest = new GetSingleScanConfigurationEvent
        {
            TenantId = _tenantProvider.TenantId,
            SingleScanConfigurationFilter = new SingleScanConfigurationFilter
            {
                ScanConfigurationId = scanConfigurationId
            }
        };

        var rpcResponse = await _eventBusService.PublishRpc<GetSingleScanConfigurationEvent, GetSingleScanConfigurationResponse>(rpcRequest, cancellationToken);

        return rpcResponse.ScanConfiguration != null;
    }
}
