namespace Mddso.Core.Common.Dtos;

/// <summary>
/// Totals of a dashboard window. Vulnerability, file and licence counts come from the latest scan
/// of each repository in the window, so rescans are not counted twice.
/// </summary>
public sealed class DashboardSummaryDto
{
    public DateTime WindowStart { get; init; }

    public DateTime WindowEnd { get; init; }

    public int TotalScans { get; init; }

    public int Connections { get; init; }

    public int Repositories { get; init; }

    public int RepositoriesWithIssues { get; init; }

    public int TotalVulnerabilities { get; init; }

    public int Critical { get; init; }

    public int High { get; init; }

    public int Medium { get; init; }

    public int Low { get; init; }

    public int Unknown { get; init; }

    public int InfectedFiles { get; init; }

    public int FilesWithSecrets { get; init; }

    public int BlockedLicenses { get; init; }

    /// <summary>
    /// Mean risk score of the repositories that have one; null when none has.
    /// </summary>
    public double? AverageRiskScore { get; init; }
}
