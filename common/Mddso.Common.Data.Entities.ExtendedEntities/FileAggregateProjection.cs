using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// A file of a scan with its findings already worked out from its scan result (vulnerabilities of its own
/// and of its packages' dependencies, licences, verdict flags, container steps), so listing files needs no
/// engine result.
/// </summary>
public class FileAggregateProjection
{
    public string Id { get; set; } = string.Empty;

    public string? ScanResultId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public string Hash { get; set; } = string.Empty;

    public long Size { get; set; }

    public bool IsArchive { get; set; }

    public ProcessingState ProcessingState { get; set; }

    /// <summary>
    /// When scanning started; DateTime.MaxValue for a file indexed but not scanned.
    /// </summary>
    public DateTime? StartTime { get; set; }

    public List<SbomVulnerability> Vulnerabilities { get; set; } = [];

    public List<SbomVulnerability> DependencyVulnerabilities { get; set; } = [];

    public List<LicenseInfo> AllowedLicenses { get; set; } = [];

    public List<LicenseInfo> BlockedLicenses { get; set; } = [];

    public bool HasSecrets { get; set; }

    public bool IsMalware { get; set; }

    public bool IsVulnerable { get; set; }

    public bool IsBlocked { get; set; }

    /// <summary>
    /// The container image steps of the file's SBOM, null when it has none.
    /// </summary>
    public List<SbomStep>? Steps { get; set; }
}
