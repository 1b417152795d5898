// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Real-time part of a scan configuration.
/// </summary>
[Serializable]
public class RealTimeScanConfigDto
{
    public RealTimeHandlingTypeDto HandlingType { get; set; }
    public bool IsEnabled { get; set; }
}
