/*
 * Immutable record describing one connection by id, name, type, URL and package type; every
 * property is required, so an initializer must set all five.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record ConnectionServiceContent
{
    public required string Id { get; init; } = null!;
    public required string Name { get; init; } = null!;
    public required string Type { get; init; } = null!;
    public required string Url { get; init; } = null!;
    public required string PackageType { get; init; } = null!;
}
