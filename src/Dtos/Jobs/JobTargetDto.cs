using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// One source a job scans: a repository of a storage (service), with the references to scan.
/// </summary>
public sealed class JobTargetDto
{
    public required string StorageId { get; init; }

    public required string RepositoryId { get; init; }

    public string? RepositoryName { get; init; }

    public string? Connection { get; init; }

    public string? Organization { get; init; }

    public string? PackageType { get; init; }

    public string? RepositoryType { get; init; }

    /// <summary>
    /// Explicit references (branches, tags); used when the selection mode asks for them.
    /// </summary>
    public IReadOnlyList<string>? References { get; init; }

    /// <summary>
    /// Overrides the job-level reference selection mode for this target.
    /// </summary>
    [JsonConverter(typeof(NullableReferenceSelectionModeConverter))]
    public ReferenceSelectionMode? ReferenceSelectionMode { get; init; }
}
