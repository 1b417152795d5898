// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common). Minimal version written by helper `core`; owner: helper `bus`.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Base of every message sent over the event bus.
/// </summary>
[Serializable]
public class EventBusInternalMessage
{
    public string? TenantId { get; set; }
    public MessagePriority MessagePriority { get; set; }
}
