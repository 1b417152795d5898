// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common). Minimal version written by helper `core`; owner: helper `bus`.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Delivery priority of a bus message.
/// </summary>
public enum MessagePriority
{
    Low = 0,
    Normal = 1,
    High = 2
}
