namespace Mddso.Core.Common.Dtos;

/// <summary>
/// One bucket of the dashboard trend series: the scans that started in it and what they found.
/// </summary>
public sealed class DashboardTrendPointDto
{
    /// <summary>
    /// Start of the bucket in the caller's time zone (with its offset).
    /// </summary>
    public DateTimeOffset PeriodStart { get; init; }

    public int Scans { get; init; }

    public int TotalVulnerabilities { get; init; }

    public int Critical { get; init; }

    public int High { get; init; }

    public int Medium { get; init; }

    public int Low { get; init; }

    public int Unknown { get; init; }

    public double? AverageRiskScore { get; init; }
}
