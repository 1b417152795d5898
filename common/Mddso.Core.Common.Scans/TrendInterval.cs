namespace Mddso.Core.Common.Scans;

/// <summary>
/// Length of one period of the vulnerability trend details.
/// </summary>
public enum TrendInterval
{
    Daily,
    Weekly,
    Monthly,
}
