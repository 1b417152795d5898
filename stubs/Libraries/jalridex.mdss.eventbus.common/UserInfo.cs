// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common). Minimal version written by helper `core`; owner: helper `bus`.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Identity of the user that triggered a bus message.
/// </summary>
[Serializable]
public class UserInfo
{
    public string UserId { get; init; }
    public string UserName { get; init; }
}
