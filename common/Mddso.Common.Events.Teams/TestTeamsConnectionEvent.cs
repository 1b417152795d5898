using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Teams;

/// <summary>
/// Asks the notification service to post a test message to a Teams webhook (WebhookUrl is AES-encrypted).
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class TestTeamsConnectionEvent() : EventBusInternalMessage
{
    public string? TeamsId { get; init; }
    public string Name { get; init; }
    public string? OldName { get; init; }
    public string? ApiKey { get; init; }
    public string WebhookUrl { get; init; }
    public string? ProductAddress { get; init; }
    public TeamsConnectionTestTypes TestType { get; init; }
}
