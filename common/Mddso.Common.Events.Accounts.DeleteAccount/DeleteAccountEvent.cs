using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.DeleteAccount;

/// <summary>
/// Asks the accounts service to delete an account.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class DeleteAccountEvent() : EventBusInternalLogMessage
{
    public string AccountId { get; init; }
}
