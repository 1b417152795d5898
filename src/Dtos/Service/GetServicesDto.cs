/*
 * Wraps a required sequence of service items with an optional status message.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class GetServicesDto
{
    public required IEnumerable<GetServiceDto> ServiceDtos { get; init; }
    /// <summary>
    /// Null when no message accompanies the list.
    /// </summary>
    public string? StatusMessage { get; init; }
}
