using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// A package (ecosystem, name, version) found by scans, with where it was seen, its known vulnerabilities and
/// its user labels (table "packages").
/// </summary>
public class Package
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Stable identifier of the package version (for example its purl).
    /// </summary>
    public string? Uid { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public string Ecosystem { get; set; } = string.Empty;

    public string? Group { get; set; }

    public string? PackageType { get; set; }

    public string? Description { get; set; }

    public string? SupplierName { get; set; }

    public string? Url { get; set; }

    public DateTime? ReleaseDate { get; set; }

    /// <summary>
    /// Whether the package is an archive (container layers report it; null when unknown).
    /// </summary>
    public bool? Archive { get; set; }

    /// <summary>
    /// Whether the package is an executable (container layers report it; null when unknown).
    /// </summary>
    public bool? Executable { get; set; }

    /// <summary>
    /// Whether the package holds structured data (container layers report it; null when unknown).
    /// </summary>
    public bool? Structured { get; set; }

    /// <summary>
    /// Whether the version is the newest published one (null when unknown).
    /// </summary>
    public bool? UpToDate { get; set; }

    /// <summary>
    /// How often new versions are published, as the engine words it (for example "monthly").
    /// </summary>
    public string? UpdateFrequency { get; set; }

    /// <summary>
    /// The package's licences, split by the workflow's licence policy.
    /// </summary>
    public Licenses? Licenses { get; set; }

    /// <summary>
    /// Hashes of the package's files and of the container steps that contained it.
    /// </summary>
    public List<Hash>? Hashes { get; set; }

    public List<Dependency>? Dependencies { get; set; }

    /// <summary>
    /// Newest published version, as the engine reported it.
    /// </summary>
    public LatestPackageInfo? Latest { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    public List<RepositoryReference> Repositories { get; set; } = [];

    public List<Cve> Vulnerabilities { get; set; } = [];

    public List<PackageLabel> Labels { get; set; } = [];

    /// <summary>
    /// Not stored. Set on a package built from one scan's findings: saving it merges it into the stored
    /// package of the same id (repository references and hashes are combined, labels and creation time
    /// kept) instead of replacing it.
    /// </summary>
    public bool MergeWithStored { get; set; }
}
