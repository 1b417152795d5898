namespace Mddso.Core.Common.Dtos;

/// <summary>
/// The dashboard trend series, oldest bucket first; buckets without scans are present with zeros.
/// </summary>
public sealed class DashboardTrendsDto
{
    /// <summary>
    /// "day", "week" or "month".
    /// </summary>
    public required string Interval { get; init; }

    public required string TimeZone { get; init; }

    public IReadOnlyList<DashboardTrendPointDto> Points { get; init; } = [];
}
