namespace Mddso.Common.Models.CoreDtos;

/// <summary>
/// Summary of one file's scan result as the API lists it (for example the files of an archive): the
/// file's identity, the engine's verdicts and the vulnerability counts of its packages.
/// </summary>
public class CoreScanResultRestDto
{
    public string? DataId { get; init; }

    public string? FileName { get; init; }

    public string? Sha256 { get; init; }

    public long? FileSize { get; init; }

    public string? FileType { get; init; }

    /// <summary>
    /// The engine's overall result code and text (scan_all_result_i / scan_all_result_a).
    /// </summary>
    public int? ScanResult { get; init; }

    public string? ScanResultText { get; init; }

    /// <summary>
    /// "Allowed" or "Blocked", and why.
    /// </summary>
    public string? ProcessResult { get; init; }

    public string? BlockedReason { get; init; }

    public bool IsMalware { get; init; }

    public bool HasSecrets { get; init; }

    public bool IsBlocked { get; init; }

    public bool IsVulnerable { get; init; }

    public required VulnerabilityIssuesDto VulnerabilityIssues { get; init; }

    /// <summary>
    /// Highest severity among the file's vulnerabilities; null when it has none.
    /// </summary>
    public SeverityDto? Severity { get; init; }

    public required List<string> AllowedLicenses { get; init; }

    public required List<string> BlockedLicenses { get; init; }

    public int PackageCount { get; init; }
}
