namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Paging (zero-based Page), sorting (SortBy is a property name), a free-text Filter and Search for
/// repository queries. Missing values fall back to page 0 of <see cref="DefaultPageSize"/>.
/// </summary>
public record QueryOptions(
    int? Page = null,
    int? PageSize = null,
    string? SortBy = null,
    SortOrder? SortOrder = null,
    string? Filter = null,
    string? Search = null)
{
    public const int DefaultPageSize = 10;

    /// <summary>
    /// Page 0 of <see cref="DefaultPageSize"/> items, unsorted.
    /// </summary>
    public static QueryOptions Default { get; } = new(0, DefaultPageSize);

    public int EffectivePage => Math.Max(Page ?? 0, 0);

    public int EffectivePageSize => PageSize is > 0 ? PageSize.Value : DefaultPageSize;

    /// <summary>
    /// The zero-based page holding item <paramref name="offset"/> when pages hold <paramref name="count"/> items.
    /// </summary>
    public static int CalculatePage(int count, int offset) => count <= 0 ? 0 : Math.Max(offset, 0) / count;
}
