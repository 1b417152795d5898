/*
 * Reply to a start-scan request. ScanId is left out of the serialized JSON entirely when it is
 * null.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;

[method: JsonConstructor]
[Serializable]
public sealed class StartScanRpcResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ScanId { get; init; }
}
