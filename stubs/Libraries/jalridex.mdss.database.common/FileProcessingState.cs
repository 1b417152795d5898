// Stand-in for the maker's database library (jalridex.mdss.database.common): processing state of a stored file,
// kept as an integer in files."ProcessingState".
namespace jalridex.mdss.database.common;

/// <summary>
/// Where a file stands in the scan and remediation pipeline.
/// </summary>
public enum FileProcessingState
{
    Pending = 0,
    InProgress = 1,
    Available = 2,
    Blocked = 3,
    FailedRemediation = 4,
    Failed = 5
}
