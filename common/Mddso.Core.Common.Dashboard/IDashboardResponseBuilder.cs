using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Models;

namespace Mddso.Core.Common.Dashboard;

/// <summary>
/// Turns a window's scan points into the dashboard summary and trend series.
/// </summary>
public interface IDashboardResponseBuilder
{
    DashboardSummaryDto BuildSummary(IReadOnlyList<TrendScanPoint> points, DateTime windowStartUtc, DateTime windowEndUtc);

    /// <summary>
    /// Buckets the points by the window's granularity, with bucket boundaries at local midnight
    /// (week starts Monday, month starts on the 1st) in <paramref name="timeZone"/>.
    /// </summary>
    DashboardTrendsDto BuildTrends(IReadOnlyList<TrendScanPoint> points, DashboardWindow window, TimeZoneInfo timeZone);
}
