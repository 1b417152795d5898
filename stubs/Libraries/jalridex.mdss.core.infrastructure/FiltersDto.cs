// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// File filters of a stored scan configuration (none are read by the gateway).
/// </summary>
[Serializable]
public class FiltersDto
{
}
