/*
 * Request to update one scan instance. A required id names the instance, and a required
 * UpdateScanInstanceDto carries the update data.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanInstance;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance;

[method: JsonConstructor]
[Serializable]
internal sealed class UpdateScanInstanceEvent() : EventBusInternalLogMessage
{
    public required string ScanInstanceId { get; init; }

    public required UpdateScanInstanceDto ScanInstance { get; init; }
}
