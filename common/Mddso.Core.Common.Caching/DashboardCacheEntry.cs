using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Models;

namespace Mddso.Core.Common.Caching;

/// <summary>
/// What the dashboard cache holds per window (and connection): the summary and the raw scan points
/// the trend series is built from.
/// </summary>
public sealed class DashboardCacheEntry
{
    public required DashboardSummaryDto Summary { get; init; }

    public IReadOnlyList<TrendScanPoint> TrendScanPoints { get; init; } = [];
}
