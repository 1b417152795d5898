// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Progress of a scan's discovery phase (enumerating what there is to scan). The gateway names
/// Unknown and NotStarted; the others let a stored scan say how far discovery got.
/// </summary>
public enum DiscoveryState
{
    Unknown = 0,
    NotStarted = 1,
    Running = 2,
    Completed = 3,
    Failed = 4
}
