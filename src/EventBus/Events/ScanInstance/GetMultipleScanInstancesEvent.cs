/*
 * Request for several scan instances, together with its internal filter type. The filter holds
 * only an optional scan pool id, and the filter property on the request keeps a public setter.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance;

[method: JsonConstructor]
[Serializable]
internal sealed class GetMultipleScanInstancesEvent() : EventBusInternalMessage
{
    public required MultipleScanInstancesFilter MultipleScanInstancesFilter { get; set; }
}

[Serializable]
internal sealed class MultipleScanInstancesFilter
{
    public string? ScanPoolId { get; init; }
}
