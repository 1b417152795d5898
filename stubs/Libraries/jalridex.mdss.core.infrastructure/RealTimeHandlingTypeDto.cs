// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// What a real-time scan does when its repository changes.
/// </summary>
public enum RealTimeHandlingTypeDto
{
    Scan = 0,
    Notify = 1
}
