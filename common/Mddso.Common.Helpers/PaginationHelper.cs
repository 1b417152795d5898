namespace Mddso.Common.Helpers;

/// <summary>
/// Builds and checks paging parameters.
/// </summary>
public static class PaginationHelper
{
    public const int MaxPageSize = 500;

    /// <summary>
    /// Returns null when no paging value is given. Throws <see cref="ArgumentException"/> for a page
    /// size outside 1..<see cref="MaxPageSize"/>, or both a page number and a cursor.
    /// </summary>
    public static Models.Pagination.Pagination? GetPaginationParameters(int? pageSize, int? pageNumber, string? cursor, string? filter)
    {
        if (pageSize is null && pageNumber is null && string.IsNullOrEmpty(cursor) && string.IsNullOrEmpty(filter))
        {
            return null;
        }

        if (pageSize is < 1 or > MaxPageSize)
        {
            throw new ArgumentException($"Page size must be between 1 and {MaxPageSize}.", nameof(pageSize));
        }

        if (pageNumber is not null && !string.IsNullOrEmpty(cursor))
        {
            throw new ArgumentException("Give either a page number or a cursor, not both.", nameof(cursor));
        }

        return new Models.Pagination.Pagination
        {
            PageSize = pageSize,
            PageNumber = pageNumber,
            Cursor = string.IsNullOrEmpty(cursor) ? null : cursor,
            Filter = string.IsNullOrEmpty(filter) ? null : filter
        };
    }
}
