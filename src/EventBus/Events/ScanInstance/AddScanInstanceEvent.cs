/*
 * Request to add one scan instance, wrapping a required, init-only AddScanInstanceDto.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanInstance;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance;

[method: JsonConstructor]
[Serializable]
internal sealed class AddScanInstanceEvent() : EventBusInternalLogMessage
{
    public required AddScanInstanceDto ScanInstance { get; init; }
}
