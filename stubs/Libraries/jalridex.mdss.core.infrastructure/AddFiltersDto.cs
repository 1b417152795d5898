// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// File filters of a new scan configuration. The gateway always sends an empty set (no filtering).
/// </summary>
[Serializable]
public class AddFiltersDto
{
}
