namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// One page of a query: the items, whether later pages exist, and the total number of matches.
/// </summary>
public class PaginatedResult<T>
{
    public IReadOnlyList<T> Items { get; init; } = [];

    public bool HasMoreItems { get; init; }

    public int TotalCount { get; init; }
}
