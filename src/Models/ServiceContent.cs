/*
 * Immutable record grouping repositories with optional organizations, connections and pagination;
 * only Repositories is required, while PrioritizedRepositories and ResponseMessage have setters
 * and can change after creation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record ServiceContent
{
    public required IEnumerable<RepositoryServiceContent> Repositories { get; init; }
    public IEnumerable<OrganizationServiceContent>? Organizations { get; init; }
    public IEnumerable<ConnectionServiceContent>? Connections { get; init; }
    public global::Mddso.Common.Models.Pagination.Pagination? Pagination { get; init; }
    /// <summary>
    /// Left out of serialized JSON while the list is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public List<global::Mddso.Common.Models.Pagination.PrioritizedRepositories>? PrioritizedRepositories { get; set; }
    public int TotalRepositories { get; init; }
    public string? ResponseMessage { get; set; }
}
