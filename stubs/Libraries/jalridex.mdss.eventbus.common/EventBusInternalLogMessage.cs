// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): message that names its user.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// A message whose handling is audited, so it carries the user who caused it.
/// </summary>
[Serializable]
public class EventBusInternalLogMessage : EventBusInternalMessage
{
    public UserInfo UserInfo { get; init; } = null!;
}
