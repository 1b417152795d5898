/*
 * Request to delete one scan instance, identified by its required, init-only id.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance;

[method: JsonConstructor]
[Serializable]
internal sealed class DeleteScanInstanceEvent() : EventBusInternalLogMessage
{
    public required string ScanInstanceId { get; init; }
}
