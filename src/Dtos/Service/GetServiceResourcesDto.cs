/*
 * Wraps a required list of service resource names as strings.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class GetServiceResourcesDto
{
    public required IEnumerable<string> Resources { get; init; }
}
