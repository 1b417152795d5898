namespace Mddso.Common.Models;

/// <summary>
/// Progress of the discovery (enumeration of files to scan) of a scan.
/// </summary>
public enum DiscoveryState
{
    Unknown = 0,
    NotStarted = 1,
    InProgress = 2,
    Completed = 3,
    Failed = 4,
}
