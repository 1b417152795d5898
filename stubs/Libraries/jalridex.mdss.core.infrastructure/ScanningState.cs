// Stand-in for the maker's scan state enum (jalridex.mdss.core.infrastructure). Minimal version written by the
// data2 helper for the scans table; upper-case names are aliases the gateway uses interchangeably.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Life-cycle state of a scan.
/// </summary>
public enum ScanningState
{
    Unknown = 0,
    New = 1,
    NotStarted = 2,
    Pending = 3,
    Initializing = 4,
    Started = 5,
    Running = 6,
    Active = 7,
    Idle = 8,
    Completed = 9,
    Failed = 10,
    Aborted = 11,
    RUNNING = Running,
    FAILED = Failed
}
