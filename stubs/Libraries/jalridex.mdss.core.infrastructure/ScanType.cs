// Stand-in for the maker's scan type enum (jalridex.mdss.core.infrastructure). Minimal version written by the
// data2 helper for the scans table; Realtime is an alias of RealTime.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How a scan was triggered.
/// </summary>
public enum ScanType
{
    Manual = 0,
    OnDemand = 1,
    ScanNow = 2,
    Scheduled = 3,
    RealTime = 4,
    Realtime = RealTime
}
