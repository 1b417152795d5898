// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): base of every bus message.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Base of every message sent over the bus. Messages travel as JSON of their concrete type.
/// </summary>
[Serializable]
public class EventBusInternalMessage
{
    public string? TenantId { get; set; }

    public MessagePriority MessagePriority { get; set; }
}
