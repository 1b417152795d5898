namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Paging, sorting and text filtering of a repository query. Page is 0-based.
/// </summary>
public sealed record QueryOptions(
    int? Page = null,
    int? PageSize = null,
    string? SortBy = null,
    SortOrder? SortOrder = null,
    string? Filter = null,
    string? Search = null)
{
    public static QueryOptions Default { get; } = new(0, 10);
}
