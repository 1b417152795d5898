// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How far an API key reaches.
/// </summary>
public enum ApiKeyScope
{
    Tenant = 0
}
