using Mddso.Common.Models.Packages;

namespace Mddso.Common.Models;

/// <summary>
/// A package installed by a container image layer, with the hashes of its files, whether it is an
/// archive or executable, its licences and vulnerabilities. Labels are added by the API.
/// </summary>
public class ContainerPackage
{
    public string Uid { get; set; } = string.Empty;

    public string Ecosystem { get; set; } = string.Empty;

    public string? Group { get; set; }

    public string PackageName { get; set; } = string.Empty;

    public string PackageVersion { get; set; } = string.Empty;

    public string? PackageType { get; set; }

    public string? Description { get; set; }

    public string? SupplierName { get; set; }

    public string? Url { get; set; }

    public DateTime? ReleaseDate { get; set; }

    public bool? UpToDate { get; set; }

    public string? UpdateFrequency { get; set; }

    public bool? Archive { get; set; }

    public bool? Executable { get; set; }

    public bool? Structured { get; set; }

    public List<Hash>? Hashes { get; set; }

    public Licenses? Licenses { get; set; }

    public List<SbomVulnerability>? Vulnerabilities { get; set; }

    public VulnerabilityIssues? VulnerabilityCounts { get; set; }

    public List<Dependency>? Dependencies { get; set; }

    public LatestPackageInfo? Latest { get; set; }

    public List<PackageLabel>? Labels { get; set; }
}
