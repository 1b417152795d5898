/*
 * Reply carrying one scan instance. The instance is left out of the serialized JSON when it is
 * null.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanInstance;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;

[method: JsonConstructor]
[Serializable]
public sealed class GetSingleScanInstanceRpcResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ScanInstanceDto? ScanInstance { get; init; }
}
