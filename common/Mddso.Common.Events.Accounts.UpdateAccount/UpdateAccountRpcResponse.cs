using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Accounts.UpdateAccount;

/// <summary>
/// Reply to UpdateAccountEvent with the updated account.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class UpdateAccountRpcResponse() : RpcResponse
{
    public AccountDto? Account { get; init; }
}
