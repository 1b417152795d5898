using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.Events.Accounts.AccountDbQuery;

/// <summary>
/// Reply to AccountDbQueryEvent: one account as JSON (Content) or AccountDto JSON texts (ListContent).
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class AccountDbQueryRpcResponse() : RpcResponse
{
    public JsonObject? Content { get; init; }
    public IEnumerable<string>? ListContent { get; init; }
}
