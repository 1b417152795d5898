using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.DeleteAccount;

/// <summary>
/// Reply to DeleteAccountEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class DeleteAccountRpcResponse() : RpcResponse
{

}
