/*
 * Extends the shared service fields with a required credentials string for adding a service.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record AddServiceDto : ServiceDto
{
    public required string Credentials { get; init; }
}
