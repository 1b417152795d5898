// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Configuration of a scan as sent to the workflow manager.
/// </summary>
[Serializable]
public class ScanConfigDto
{
    public RealTimeScanConfigDto? RealTimeScanConfig { get; set; }
}
