/*
 * Result of one scan: its id plus required repository, scan information and status records, with
 * optional metadata text and SBOM details.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Storage;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class ScanResultDto
{
    public required string ScanId { get; init; }

    public required RepositoryDetails Repository { get; init; }
    
    public required ScanInformation ScanInformation { get; init; }
    
    public required ScanStatus ScanStatus { get; init; }
    
    public string? Metadata { get; init; }

    /// <summary>
    /// This is the only member with a public setter, so it can be filled in after construction.
    /// </summary>
    public SbomDocumentInfo? SbomDocument { get; set; }
}
