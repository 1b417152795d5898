/*
 * Defines three shapes: one names a service and a set of repository ids, one returns the service
 * id and name, and the last gives each repository's default reference and its references.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class GetServiceReferencesDto
{
    public required string ServiceId { get; init; }
    public required IEnumerable<string> RepositoryIds { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class GetServiceReferencesResponseDto
{
    public required string ServiceId { get; init; }
    public required string ServiceName { get; init; }
    /// <summary>
    /// Unlike the other members this one has a public setter, so the list can be replaced after the
    /// object is built.
    /// </summary>
    public required IEnumerable<RepositoryReferenceData> RepositoryReferenceInfoArray { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class RepositoryReferenceData
{
    public required string RepositoryId { get; init; }
    public required string DefaultReference { get; init; }
    /// <summary>
    /// DefaultReference is a separate string and need not appear in this list.
    /// </summary>
    public required IEnumerable<string> References { get; init; }
}
