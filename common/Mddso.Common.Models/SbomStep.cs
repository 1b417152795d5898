using Mddso.Common.Models.CoreDtos;

namespace Mddso.Common.Models;

/// <summary>
/// One layer (build step) of a container image: the command that made it, its digest (Sha256), the
/// packages it added and their vulnerabilities.
/// </summary>
public class SbomStep
{
    public int Step { get; set; }

    public string Command { get; set; } = string.Empty;

    public string? Sha256 { get; set; }

    public List<ContainerPackage>? Packages { get; set; }

    public int VulnerabilityCount { get; set; }

    public VulnerabilityIssues? VulnerabilityCounts { get; set; }

    /// <summary>
    /// Highest severity among the step's vulnerabilities.
    /// </summary>
    public SeverityDto? Severity { get; set; }
}
