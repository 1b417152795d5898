/*
 * Bus data contract, built through the parameterless JsonConstructor; the result status comes from
 * RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.ApiKey;

/// <summary>
/// Reply to GetApiKeysRpcEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetApiKeysRpcResponse() : RpcResponse
{
    /// <summary>
    /// Null unless the replying side sets it; check Result first.
    /// </summary>
    public IEnumerable<ApiKeyDto>? ApiKeys { get; init; }
}
