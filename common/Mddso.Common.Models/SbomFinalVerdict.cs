namespace Mddso.Common.Models;

/// <summary>
/// The engine's SBOM verdict: whether the file was blocked for its packages, and the vulnerability counts.
/// </summary>
public class SbomFinalVerdict
{
    public bool? Blocked { get; set; }

    public string? BlockedReason { get; set; }

    public VulnerabilityIssues? VulnerabilityCounts { get; set; }
}
