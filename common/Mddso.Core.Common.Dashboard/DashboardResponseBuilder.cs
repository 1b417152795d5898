/*
 * Turns a window's scan points into a summary and a trend series. The summary counts every scan
 * but takes findings only from the latest scan per service and repository, which is the same
 * selection the leaderboard uses. Trends convert each UTC start to the caller's time zone and
 * floor it to its day, Monday-based week or month. Every bucket from the window start to now is
 * emitted.
 */
using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Models;

namespace Mddso.Core.Common.Dashboard;

/// <summary>
/// Default <see cref="IDashboardResponseBuilder"/>.
/// </summary>
public sealed class DashboardResponseBuilder : IDashboardResponseBuilder
{
    public DashboardSummaryDto BuildSummary(IReadOnlyList<TrendScanPoint> points, DateTime windowStartUtc, DateTime windowEndUtc)
    {
        // TotalScans and Connections use all points, including rescans and points without a
        // repository id. The other counts use only the latest scans, so a repository scanned three
        // times counts its findings once.
        var latest = LatestPerRepository(points).ToList();
        // Unscored repositories are left out of the average: scores 10, 20 and 25 give 18.33, and
        // no scores at all give null.
        var scored = latest.Where(p => p.RiskScore.HasValue).ToList();
        return new DashboardSummaryDto
        {
            WindowStart = windowStartUtc,
            WindowEnd = windowEndUtc,
            TotalScans = points.Count,
            Connections = points.Select(p => p.ServiceId).Where(id => !string.IsNullOrEmpty(id)).Distinct().Count(),
            Repositories = latest.Count,
            RepositoriesWithIssues = latest.Count(p => p.TotalVulnerabilities > 0 || p.InfectedFiles > 0 || p.FilesWithSecrets > 0 || p.BlockedLicenses > 0),
            TotalVulnerabilities = latest.Sum(p => p.TotalVulnerabilities),
            Critical = latest.Sum(p => p.Critical),
            High = latest.Sum(p => p.High),
            Medium = latest.Sum(p => p.Medium),
            Low = latest.Sum(p => p.Low),
            Unknown = latest.Sum(p => p.Unknown),
            InfectedFiles = latest.Sum(p => p.InfectedFiles),
            FilesWithSecrets = latest.Sum(p => p.FilesWithSecrets),
            BlockedLicenses = latest.Sum(p => p.BlockedLicenses),
            AverageRiskScore = scored.Count > 0 ? Math.Round(scored.Average(p => p.RiskScore!.Value), 2) : null
        };
    }

    public DashboardTrendsDto BuildTrends(IReadOnlyList<TrendScanPoint> points, DashboardWindow window, TimeZoneInfo timeZone)
    {
        var bucket = DashboardWindows.GetBucket(window);
        var nowUtc = DateTime.UtcNow;
        // first and last are local bucket starts. A week window with daily buckets gives eight
        // points, from the start day through today; a year window gives 13 monthly points.
        var first = BucketStart(ToLocal(DashboardWindows.GetStartUtc(window, nowUtc), timeZone), bucket);
        var last = BucketStart(ToLocal(nowUtc, timeZone), bucket);

        // Groups whose key falls outside first..last are never emitted, for example cached points
        // older than a window recomputed with a later now.
        var groups = points
            .GroupBy(p => BucketStart(ToLocal(p.StartTime, timeZone), bucket))
            .ToDictionary(g => g.Key, g => g.ToList());

        var result = new List<DashboardTrendPointDto>();
        for (var start = first; start <= last; start = Next(start, bucket))
        {
            var inBucket = groups.GetValueOrDefault(start) ?? [];
            var scored = inBucket.Where(p => p.RiskScore.HasValue).ToList();
            // start has the Unspecified kind, so GetUtcOffset reads it as wall time in timeZone,
            // and the DateTimeOffset constructor accepts that offset.
            result.Add(new DashboardTrendPointDto
            {
                PeriodStart = new DateTimeOffset(start, timeZone.GetUtcOffset(start)),
                Scans = inBucket.Count,
                TotalVulnerabilities = inBucket.Sum(p => p.TotalVulnerabilities),
                Critical = inBucket.Sum(p => p.Critical),
                High = inBucket.Sum(p => p.High),
                Medium = inBucket.Sum(p => p.Medium),
                Low = inBucket.Sum(p => p.Low),
                Unknown = inBucket.Sum(p => p.Unknown),
                AverageRiskScore = scored.Count > 0 ? Math.Round(scored.Average(p => p.RiskScore!.Value), 2) : null
            });
        }

        return new DashboardTrendsDto
        {
            Interval = bucket.ToString().ToLowerInvariant(),
            TimeZone = timeZone.Id,
            Points = result
        };
    }

    /// <summary>
    /// The newest point of each (service, repository) pair; points without a repository id are skipped.
    /// </summary>
    public static IEnumerable<TrendScanPoint> LatestPerRepository(IEnumerable<TrendScanPoint> points)
        => points
            .Where(p => !string.IsNullOrEmpty(p.RepositoryId))
            .GroupBy(p => (p.ServiceId, p.RepositoryId))
            .Select(g => g.MaxBy(p => p.StartTime)!);

    /// <summary>
    /// Setting the kind to Utc makes the conversion read the value as UTC, whatever kind it carried
    /// before.
    /// </summary>
    private static DateTime ToLocal(DateTime utc, TimeZoneInfo timeZone)
        => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), timeZone);

    private static DateTime BucketStart(DateTime local, TrendBucket bucket)
    {
        var day = DateTime.SpecifyKind(local.Date, DateTimeKind.Unspecified);
        // The week floor uses (DayOfWeek + 6) % 7, which is the number of days since Monday.
        // Sunday (0) goes back 6 days, Monday stays put and Wednesday goes back 2.
        return bucket switch
        {
            TrendBucket.Day => day,
            TrendBucket.Week => day.AddDays(-(((int)day.DayOfWeek + 6) % 7)),
            TrendBucket.Month => new DateTime(day.Year, day.Month, 1, 0, 0, 0, DateTimeKind.Unspecified),
            _ => day
        };
    }

    /// <summary>
    /// Any bucket other than Day or Week steps by one calendar month, matching the Month floor.
    /// </summary>
    private static DateTime Next(DateTime start, TrendBucket bucket) => bucket switch
    {
        TrendBucket.Day => start.AddDays(1),
        TrendBucket.Week => start.AddDays(7),
        _ => start.AddMonths(1)
    };
}
