using Mddso.Core.Common.Models;

namespace Mddso.Core.Common.Dashboard;

/// <summary>
/// Length and trend granularity of each <see cref="DashboardWindow"/>.
/// </summary>
public static class DashboardWindows
{
    /// <summary>
    /// First instant (UTC) covered by <paramref name="window"/> when it ends at <paramref name="nowUtc"/>.
    /// </summary>
    public static DateTime GetStartUtc(DashboardWindow window, DateTime nowUtc) => window switch
    {
        DashboardWindow.Week => nowUtc.AddDays(-7),
        DashboardWindow.Month => nowUtc.AddMonths(-1),
        DashboardWindow.Quarter => nowUtc.AddMonths(-3),
        DashboardWindow.Year => nowUtc.AddYears(-1),
        _ => throw new ArgumentOutOfRangeException(nameof(window), window, "Unknown dashboard window.")
    };

    /// <summary>
    /// Bucket size of the trend chart: days for a week or a month, weeks for a quarter, months for a year.
    /// </summary>
    public static TrendBucket GetBucket(DashboardWindow window) => window switch
    {
        DashboardWindow.Week or DashboardWindow.Month => TrendBucket.Day,
        DashboardWindow.Quarter => TrendBucket.Week,
        DashboardWindow.Year => TrendBucket.Month,
        _ => throw new ArgumentOutOfRangeException(nameof(window), window, "Unknown dashboard window.")
    };
}
