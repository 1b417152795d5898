/*
 * Reply with a nullable, settable list of scan instances. Unlike the single-instance reply, the
 * list carries no JsonIgnore condition.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanInstance;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;

[method: JsonConstructor]
[Serializable]
public sealed class GetScanInstancesResponse() : RpcResponse
{
    public List<ScanInstanceDto>? ScanInstances { get; set; }
}
