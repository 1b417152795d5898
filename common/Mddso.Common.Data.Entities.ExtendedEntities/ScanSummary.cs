/*
 * Holds one scan's totals as plain counters and two licence lists.
 */
using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// Totals of one scan: files, findings, packages and licences.
/// </summary>
public class ScanSummary
{
    public int TotalFiles { get; set; }

    public int MalwareFiles { get; set; }

    public int SecretFiles { get; set; }

    public int BlockedFiles { get; set; }

    /// <summary>
    /// The five severity counters Critical, High, Medium, Low and Unknown.
    /// </summary>
    public int Critical { get; set; }

    public int High { get; set; }

    public int Medium { get; set; }

    public int Low { get; set; }

    public int Unknown { get; set; }

    public int TotalPackages { get; set; }

    public int VulnerablePackages { get; set; }

    /// <summary>
    /// Both licence lists start empty rather than null.
    /// </summary>
    public List<LicenseInfo> AllowedLicenses { get; set; } = [];

    public List<LicenseInfo> BlockedLicenses { get; set; } = [];
}
