namespace Mddso.Core.Common.Dashboard;

/// <summary>
/// Size of one point of a dashboard trend series.
/// </summary>
public enum TrendBucket
{
    Day,
    Week,
    Month,
}
