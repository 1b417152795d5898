namespace Mddso.Core.Common.Dtos;

/// <summary>
/// One entry of the top-risky leaderboard: a repository and the findings of its latest scan.
/// </summary>
public sealed class TopRiskyRepositoryDto
{
    public required string RepositoryId { get; init; }

    public string? RepositoryName { get; init; }

    public string? ServiceId { get; init; }

    public string? ServiceName { get; init; }

    public string? ProtocolType { get; init; }

    public int RiskScore { get; init; }

    public int TotalVulnerabilities { get; init; }

    public int Critical { get; init; }

    public int High { get; init; }

    public int Medium { get; init; }

    public int Low { get; init; }

    public int Unknown { get; init; }

    public required string LastScanId { get; init; }

    public DateTime LastScanTime { get; init; }
}
