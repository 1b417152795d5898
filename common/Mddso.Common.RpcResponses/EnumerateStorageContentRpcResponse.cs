using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.RpcResponses;

/// <summary>
/// Reply to EnumerateStorageContentEvent; Content is a ServiceContent as JSON.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateStorageContentRpcResponse() : RpcResponse
{
    public JsonObject? Content { get; init; }
}
