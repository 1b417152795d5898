using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// One row of the scans table of the all-scans PDF report.
/// </summary>
public sealed class PdfScan
{
    /// <summary>
    /// "repository:reference", or the repository alone when there is no reference.
    /// </summary>
    public required string ScannedReference { get; init; }

    public string? WorkflowUsed { get; init; }

    public required string ThreatsMessage { get; init; }

    public required string SecretsMessage { get; init; }

    /// <summary>
    /// Start time as "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public required string ScannedOn { get; init; }

    /// <summary>
    /// Address of the scan's report in the product.
    /// </summary>
    public required string Link { get; init; }

    /// <summary>
    /// Ids of the blocked licences found.
    /// </summary>
    public List<string> LicenseRisk { get; init; } = [];

    public List<string> Remediations { get; init; } = [];

    public bool HasVulnerablePackages { get; init; }

    public bool IsScanFailedOrCancelled { get; init; }

    public VulnerabilityCountsRest? VulnerabilityCounts { get; init; }

    /// <summary>
    /// The scanning state's name, e.g. "Completed".
    /// </summary>
    public string? ScanStatus { get; init; }
}
