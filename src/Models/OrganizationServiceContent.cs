/*
 * Immutable record holding an organization's id and name, both of which an initializer must set.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record OrganizationServiceContent
{
    public required string Id { get; init; } = null!;
    public required string Name { get; init; } = null!;
}
