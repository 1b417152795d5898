/*
 * Reply types for scan pool RPC calls, each extending RpcResponse; the update and delete replies
 * add no fields of their own.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;

[Serializable]
sealed public class AddScanPoolRpcResponse : RpcResponse
{
    /// <summary>
    /// System.Text.Json leaves this property out of the written JSON when it is null, as with the
    /// other payload properties in this file.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ScanPoolId { get; init; }
}

[Serializable]
sealed public class UpdateScanPoolRpcResponse : RpcResponse
{
}

[Serializable]
sealed public class DeleteScanPoolRpcResponse : RpcResponse
{
}

[Serializable]
sealed public class GetSingleScanPoolRpcResponse : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ScanPoolDto? ScanPool { get; init; }
}

[Serializable]
sealed public class GetMultipleScanPoolsRpcResponse : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<ScanPoolDto>? ScanPools { get; init; }
}
