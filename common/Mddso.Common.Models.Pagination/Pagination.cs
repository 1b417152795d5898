namespace Mddso.Common.Models.Pagination;

/// <summary>
/// Paging of a storage content listing: page-number or cursor based, with an optional filter.
/// A response carries <see cref="PrioritizedRepositoriesReference"/> when its prioritized list was
/// stored in the cache for the following pages.
/// </summary>
public sealed class Pagination
{
    /// <summary>No page size and no page number: the reader applies its own defaults.</summary>
    public static Pagination DefaultPagination => new();

    public Pagination()
    {
    }

    /// <summary>Page-number paging.</summary>
    public Pagination(int? pageSize, int? pageNumber)
    {
        PageSize = pageSize;
        PageNumber = pageNumber;
    }

    public int? PageSize { get; init; }

    public int? PageNumber { get; init; }

    public string? Cursor { get; init; }

    public string? Filter { get; init; }

    public string? NextCursor { get; init; }

    public string? PrioritizedRepositoriesReference { get; init; }
}
