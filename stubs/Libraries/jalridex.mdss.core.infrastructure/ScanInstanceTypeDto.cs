// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of scanning engine a scan instance is: MdCore is 0 and MdCloud is 1.
/// </summary>
[Serializable]
public enum ScanInstanceTypeDto
{
    MdCore,
    MdCloud
}
