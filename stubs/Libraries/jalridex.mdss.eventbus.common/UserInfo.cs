// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): identity carried on log messages.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// The user on whose behalf a message is sent.
/// </summary>
[Serializable]
public class UserInfo
{
    public string UserId { get; init; } = null!;

    public string UserName { get; init; } = null!;
}
