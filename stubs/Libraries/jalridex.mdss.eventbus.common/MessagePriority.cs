// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): message priority.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Delivery priority of a message. The default value is Normal; queues are declared as priority
/// queues, so a High message overtakes waiting Normal and Low ones.
/// </summary>
public enum MessagePriority
{
    Low = -1,
    Normal = 0,
    High = 1
}
