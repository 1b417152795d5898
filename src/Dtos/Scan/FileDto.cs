/*
 * Immutable record describing one scanned file: its identity, location, vulnerability counts,
 * CVEs, verdict flags, status, size, hash and start time. Optional extras are scan steps,
 * licenses, metadata, source packages and archive progress. Members marked required must be set in
 * every object initializer, while nullable ones may be left null.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Packages;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record FileDto
{
    public required string Id { get; init; }
    public required string ScanResultId { get; init; }
    public required string FileName { get; init; }
    public required string FilePath { get; init; }
    public required VulnerabilityCountsDto VulnerabilityIssues { get; init; }
    /// <summary>
    /// Kept separate from VulnerabilityIssues so counts for the file itself and for its
    /// dependencies stay distinct.
    /// </summary>
    public required VulnerabilityCountsDto DependencyVulnerabilityIssues { get; init; }
    public required List<CveDto> Cves { get; init; }
    public List<StepDto>? Steps { get; init; }
    public required bool IsMalware { get; init; }
    public required bool HasSecrets { get; init; }
    public required bool Blocked { get; init; }
    public required bool Vulnerable { get; init; }
    public LicensesDto? Licenses { get; init; }

    /// <summary>
    /// Not required, so it takes default(ProcessingState) when an initializer omits it.
    /// </summary>
    public ProcessingState ProcessingState { get; init; }

    public required ScanStatusDto ScanStatus { get; init; }

    public required bool IsArchive { get; init; }

    // --------------------------------
    // Archive progress
    // --------------------------------

    public int? ArchiveFilesProcessed { get; init; }

    public int? ArchiveFilesTotal { get; init; }

    /// <summary>
    /// A long, so sizes above int.MaxValue bytes fit.
    /// </summary>
    public required long Size { get; init; }

    public required string Hash { get; init; }

    public required DateTime StartTime { get; init; }

    public string? Metadata { get; init; }

    public List<SourceCodePackageDto>? Packages { get; init; }
}
