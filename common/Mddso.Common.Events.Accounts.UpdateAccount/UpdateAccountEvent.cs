using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Accounts.UpdateAccount;

/// <summary>
/// Asks the accounts service to update an account.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class UpdateAccountEvent() : EventBusInternalLogMessage
{
    public string AccountId { get; init; }
    public UpdateAccountInformation AccountInformation { get; init; }
}
