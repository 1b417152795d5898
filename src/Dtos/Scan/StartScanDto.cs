/*
 * Carries the inputs for starting a scan as a record whose properties can only be set at creation;
 * four of them must be given, and the rest may stay null.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[System.Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record StartScanDto
{
    public required string StorageId { get; init; }
    public string? StorageName { get; init; }
    public required Type.ScanTypeDto ScanType { get; init; }
    public string? WorkflowId { get; init; }
    public required string RepositoryId { get; init; }
    public string? RepositoryName { get; init; }
    public ProtocolType? ProtocolType { get; init; }
    /// <summary>
    /// Being required only forces assignment, so an empty sequence is still accepted.
    /// </summary>
    public required IEnumerable<string> RepositoryReferences { get; init; }
    public string? Organization { get; init; }
    public string? Connection { get; init; }
    public string? PackageType { get; init; }
    public string? RepositoryType { get; init; }
}
