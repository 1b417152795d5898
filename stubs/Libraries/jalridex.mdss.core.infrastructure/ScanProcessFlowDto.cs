// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How a scan configuration processes files: as they are, or unpacking archives first.
/// </summary>
public enum ScanProcessFlowDto
{
    Default = 0,
    Unpacking = 1
}
