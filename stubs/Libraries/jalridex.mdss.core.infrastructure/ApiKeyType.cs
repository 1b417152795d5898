// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// What an API key is for: a user's own key (used to log in) or a key issued for the package manager.
/// </summary>
public enum ApiKeyType
{
    User = 0,
    Dpm = 1
}
