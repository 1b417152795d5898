using Mddso.Common.Models.Packages;

namespace Mddso.Common.Models;

/// <summary>
/// A package another package depends on, with its own findings.
/// </summary>
public class Dependency
{
    /// <summary>
    /// Stable identifier of the dependency version (for example its purl).
    /// </summary>
    public string? Uid { get; set; }

    public string Ecosystem { get; set; } = string.Empty;

    public string Group { get; set; } = string.Empty;

    public string PackageName { get; set; } = string.Empty;

    public string PackageVersion { get; set; } = string.Empty;

    public List<SbomVulnerability>? Vulnerabilities { get; set; }

    public VulnerabilityIssues? VulnerabilityCounts { get; set; }
}
