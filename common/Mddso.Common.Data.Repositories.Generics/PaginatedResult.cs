namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// One page of a query's results, with the total count over all pages.
/// </summary>
public sealed class PaginatedResult<T>
{
    public required IReadOnlyList<T> Items { get; init; }

    public int TotalCount { get; init; }

    public bool HasMoreItems { get; init; }
}
