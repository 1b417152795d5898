// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// What a real-time scan does when its repository changes.
/// </summary>
public enum RealTimeHandlingTypeDto
{
    Scan = 0,
    Notify = 1,

    /// <summary>
    /// Hand what was found to the default scan queue (artifact and package scans).
    /// </summary>
    SaveToDefaultQueue = 2
}
