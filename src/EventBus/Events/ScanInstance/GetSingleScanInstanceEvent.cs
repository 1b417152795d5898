/*
 * Request for one scan instance, selected by a required SingleScanInstanceFilter and derived from
 * EventBusInternalLogMessage.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance;

[method: JsonConstructor]
[Serializable]
internal sealed class GetSingleScanInstanceEvent() : EventBusInternalLogMessage
{
    public required SingleScanInstanceFilter SingleScanInstanceFilter { get; init; }
}
