/*
 * Binds the optional page, pageSize, sortBy, sortOrder, filter and search query-string values and
 * copies them into a QueryOptions record. Any parameter missing from the request stays null.
 */
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.AspNetCore.Mvc;

namespace Jalridex.Mddso.Api.Dtos;

public sealed class QueryOptionsDto
{
    [FromQuery(Name = "page")]
    public int? Page { get; set; }

    [FromQuery(Name = "pageSize")]
    public int? PageSize { get; set; }

    [FromQuery(Name = "sortBy")]
    public string? SortBy { get; set; }

    [FromQuery(Name = "sortOrder")]
    public SortOrder? SortOrder { get; set; }

    [FromQuery(Name = "filter")]
    public string? Filter { get; set; }

    [FromQuery(Name = "search")]
    public string? Search { get; set; }

    /// <summary>
    /// No defaults or range checks are applied here, so a null or negative Page reaches
    /// QueryOptions unchanged.
    /// </summary>
    public QueryOptions ToQueryOptions()
    {
        return new QueryOptions(
            Page: Page,
            PageSize: PageSize,
            SortBy: SortBy,
            SortOrder: SortOrder,
            Filter: Filter,
            Search: Search
            );
    }
}
