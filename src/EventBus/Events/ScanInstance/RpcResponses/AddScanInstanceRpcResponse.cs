/*
 * Reply to an add-scan-instance request. ScanInstanceId is omitted from the JSON when it is null.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;

[method: JsonConstructor]
[Serializable]
public sealed class AddScanInstanceRpcResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ScanInstanceId { get; init; }
}
