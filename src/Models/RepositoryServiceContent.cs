/*
 * Immutable record describing one repository; only Id and Name are required, and every other
 * property is nullable so it can be left unset.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record RepositoryServiceContent
{
    public required string Id { get; init; } = null!;
    public required string Name { get; init; } = null!;
    /// <summary>
    /// A nullable bool can hold no value as well as true or false.
    /// </summary>
    public bool? Private { get; init; }
    public DateTime? CreatedAt { get; init; }
    public DateTime? LastActivityAt { get; init; }
    public string? DefaultReference { get; init; }
    public string? NameWithNamespace { get; init; }
    public bool? EmptyRepo { get; init; }
    public string? Type { get; init; }
    public string? Url { get; init; }
    public string? PackageType { get; init; }
}
