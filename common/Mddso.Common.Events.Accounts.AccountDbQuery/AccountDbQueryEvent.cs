using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;
using Mddso.Common.Events;

namespace Mddso.Common.Events.Accounts.AccountDbQuery;

/// <summary>
/// Query to the accounts service; Content carries the query arguments.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class AccountDbQueryEvent() : EventBusInternalMessage
{
    public DbQueryType DbQueryType { get; init; }
    public JsonObject? Content { get; init; }
}
