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

    public string? SupplierName { get; set; }

    public string? Url { get; set; }

    public DateTime? ReleaseDate { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    public List<RepositoryReference> Repositories { get; set; } = [];

    public List<Cve> Vulnerabilities { get; set; } = [];

    public List<PackageLabel> Labels { get; set; } = [];
}
