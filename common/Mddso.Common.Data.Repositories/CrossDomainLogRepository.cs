/*
 * Cross-domain log rows, served by the generic EfRepository; only the way a search string narrows
 * the query is defined here.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="ICrossDomainLogRepository" />
public class CrossDomainLogRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : EfRepository<CrossDomainLog>(contextFactory), ICrossDomainLogRepository
{
    /// <summary>
    /// Search matches the storage or either repository name (case-insensitive substring).
    /// </summary>
    protected override IQueryable<CrossDomainLog> ApplySearch(IQueryable<CrossDomainLog> query, string? search)
    {
        if (string.IsNullOrWhiteSpace(search))
        {
            return query;
        }

        // Surrounding spaces are trimmed and the text is wrapped for substring matching, e.g. "
        // lab " becomes "%lab%".
        var pattern = $"%{search.Trim()}%";
        // Null names are compared as empty strings; a row is kept when any of the three names
        // matches.
        return query.Where(l => EF.Functions.ILike(l.StorageName ?? "", pattern)
                                || EF.Functions.ILike(l.LowsideRepositoryName ?? "", pattern)
                                || EF.Functions.ILike(l.HighsideRepositoryName ?? "", pattern));
    }
}
