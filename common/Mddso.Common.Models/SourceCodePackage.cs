using Mddso.Common.Models.Packages;

namespace Mddso.Common.Models;

/// <summary>
/// A package the engine found in source code or a manifest (ecosystem, group, name, version) with its
/// licences, vulnerabilities and dependencies. Target is the manifest or file it was found in. Labels are
/// not sent by the engine; the API adds the user's labels of the stored package.
/// </summary>
public class SourceCodePackage
{
    public string Uid { get; set; } = string.Empty;

    public string Ecosystem { get; set; } = string.Empty;

    public string Group { get; set; } = string.Empty;

    public string PackageName { get; set; } = string.Empty;

    public string PackageVersion { get; set; } = string.Empty;

    public string? Target { get; set; }

    public string? PackageType { get; set; }

    public string? Description { get; set; }

    public string? SupplierName { get; set; }

    public string? Url { get; set; }

    public DateTime? ReleaseDate { get; set; }

    public bool? UpToDate { get; set; }

    public string? UpdateFrequency { get; set; }

    public Licenses? Licenses { get; set; }

    public List<SbomVulnerability>? Vulnerabilities { get; set; }

    public VulnerabilityIssues? VulnerabilityCounts { get; set; }

    public List<Dependency>? Dependencies { get; set; }

    public LatestPackageInfo? Latest { get; set; }

    public List<PackageLabel>? Labels { get; set; }
}
