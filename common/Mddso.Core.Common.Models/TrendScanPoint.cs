namespace Mddso.Core.Common.Models;

/// <summary>
/// One finished scan inside a dashboard window: when it started, where it ran and what it found.
/// Trend buckets are built from these per request, so one cached list serves every time zone.
/// </summary>
public sealed record TrendScanPoint
{
    public required string ScanId { get; init; }

    public string? ServiceId { get; init; }

    public string? ServiceName { get; init; }

    public string? RepositoryId { get; init; }

    public string? RepositoryName { get; init; }

    public string? ProtocolType { get; init; }

    /// <summary>
    /// Start of the scan, UTC.
    /// </summary>
    public DateTime StartTime { get; init; }

    public int Critical { get; init; }

    public int High { get; init; }

    public int Medium { get; init; }

    public int Low { get; init; }

    public int Unknown { get; init; }

    public int InfectedFiles { get; init; }

    public int FilesWithSecrets { get; init; }

    public int BlockedLicenses { get; init; }

    public int? RiskScore { get; init; }

    public int TotalVulnerabilities => Critical + High + Medium + Low + Unknown;
}
