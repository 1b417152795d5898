/*
 * Carries an optional reference list with an optional total, so either may be null.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class GetServiceRepositoryReferencesDto
{
    public IEnumerable<string>? References { get; init; }
    /// <summary>
    /// Separate from References, so it can differ from the number of items given.
    /// </summary>
    public uint? TotalReferences { get; init; }

}
