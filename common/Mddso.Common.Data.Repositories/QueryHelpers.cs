using System.Linq.Expressions;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Paging and sorting shared by the scan and file repositories.
/// </summary>
internal static class QueryHelpers
{
    public const int DefaultPageSize = 10;

    /// <summary>
    /// Rows to skip and take for the options' 0-based page; no options means the first default-sized page.
    /// </summary>
    public static (int Skip, int Take) Page(QueryOptions? options)
    {
        var pageSize = options?.PageSize is > 0 ? options.PageSize.Value : DefaultPageSize;
        var page = options?.Page is > 0 ? options.Page.Value : 0;
        return (page * pageSize, pageSize);
    }

    /// <summary>
    /// Sorts by the property the options name (any case), or by the default key, descending unless the
    /// options ask for ascending.
    /// </summary>
    public static IQueryable<T> Sort<T, TKey>(IQueryable<T> query, QueryOptions? options, Expression<Func<T, TKey>> defaultKey)
    {
        var ascending = options?.SortOrder == SortOrder.Ascending;
        var property = options?.SortBy is { Length: > 0 } sortBy
            ? typeof(T).GetProperties().FirstOrDefault(p =>
                string.Equals(p.Name, sortBy, StringComparison.OrdinalIgnoreCase)
                && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
            : null;

        if (property == null)
            return ascending ? query.OrderBy(defaultKey) : query.OrderByDescending(defaultKey);

        return ascending
            ? query.OrderBy(e => EF.Property<object>(e!, property.Name))
            : query.OrderByDescending(e => EF.Property<object>(e!, property.Name));
    }
}
