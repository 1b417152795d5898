using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the accounts service which storage units an account can reach.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateAccountAvailableStorageUnitsRequestEvent() : EventBusInternalMessage
{
    public string AccountId { get; init; }
}
