using System.ComponentModel.DataAnnotations.Schema;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// Aggregated findings of one scan, sharing the scan's id. RowVersion guards concurrent updates.
/// </summary>
public class ScanStatistics
{
    /// <summary>
    /// An unsaved, all-zero statistics object for scans that have none yet.
    /// </summary>
    [NotMapped]
    public static ScanStatistics Default => new() { Id = string.Empty };

    public string Id { get; set; } = string.Empty;

    public DateTime StartTime { get; set; }

    public TimeSpan Duration { get; set; }

    public int TotalFiles { get; set; }

    public int InfectedFiles { get; set; }

    public int FilesWithSecrets { get; set; }

    public int TotalVulnerabilities { get; set; }

    public int Critical { get; set; }

    public int High { get; set; }

    public int Medium { get; set; }

    public int Low { get; set; }

    public int Unknown { get; set; }

    public int? TotalPackages { get; set; }

    public int? PackagesWithVulnerabilities { get; set; }

    public int? RiskScore { get; set; }

    public RiskBreakdown? RiskBreakdown { get; set; }

    public List<LicenseInfo>? AllowedLicenses { get; set; }

    public List<LicenseInfo>? BlockedLicenses { get; set; }

    public List<string>? AppliedRemediations { get; set; }

    /// <summary>
    /// Concurrency token (PostgreSQL xmin).
    /// </summary>
    public uint RowVersion { get; set; }
}
