/*
 * Empty reply to an update-scan-instance request that adds no members to RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;

[method: JsonConstructor]
[Serializable]
public sealed class UpdateScanInstanceRpcResponse() : RpcResponse
{
}
