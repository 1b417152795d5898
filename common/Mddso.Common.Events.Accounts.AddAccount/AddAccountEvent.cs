using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events.Accounts;

namespace Mddso.Common.Events.Accounts.AddAccount;

/// <summary>
/// Asks the accounts service to create an account.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class AddAccountEvent() : EventBusInternalLogMessage
{
    public AccountInformation AccountInformation { get; init; }
}
