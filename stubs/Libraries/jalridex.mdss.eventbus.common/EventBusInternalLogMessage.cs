// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common). Minimal version written by helper `core`; owner: helper `bus`.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// A bus message that carries the user on whose behalf it was sent (for audit logging).
/// </summary>
[Serializable]
public class EventBusInternalLogMessage : EventBusInternalMessage
{
    public UserInfo UserInfo { get; init; }
}
