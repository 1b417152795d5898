namespace Mddso.Common.Models.Pagination;

/// <summary>
/// A repository placed ahead of the others in a paged listing, with its rank.
/// </summary>
public sealed class PrioritizedRepositories
{
    public string RepositoryId { get; init; } = string.Empty;

    public string? RepositoryName { get; init; }

    public int Priority { get; init; }
}
