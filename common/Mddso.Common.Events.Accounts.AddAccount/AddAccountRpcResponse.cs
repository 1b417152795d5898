using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Accounts.AddAccount;

/// <summary>
/// Reply to AddAccountEvent with the created account.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class AddAccountRpcResponse() : RpcResponse
{
    public AccountDto? Account { get; init; }
}
