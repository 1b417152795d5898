// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How a scan was started. Some names are aliases of the same value.
/// </summary>
public enum ScanType
{
    ScanNow = 0,
    OnDemand = ScanNow,
    Scheduled = 1,
    RealTime = 2,
    Realtime = RealTime,
    Manual = 3,
    SCAN_TYPE_CONTENT_RESCAN = 4,
    SCAN_TYPE_FORCE_RESCAN = 5
}
