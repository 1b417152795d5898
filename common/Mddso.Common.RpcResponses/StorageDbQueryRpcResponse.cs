using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.RpcResponses;

/// <summary>
/// Reply to StorageDbQueryMessage: one storage as JSON (Content) or a list of JSON texts (ListContent).
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class StorageDbQueryRpcResponse() : RpcResponse
{
    public JsonObject? Content { get; init; }
    public IEnumerable<string>? ListContent { get; init; }
}
