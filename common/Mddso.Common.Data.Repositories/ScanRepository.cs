/*
 * Reads scan projections without tracking: by id, as the newest scan for a storage, scan type and
 * repository, and as a counted, sorted page for any predicate. Each method opens and disposes its
 * own context.
 */
using System.Linq.Expressions;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// EF Core implementation of IScanRepository.
/// </summary>
public sealed class ScanRepository(IDbContextFactory<CommonDbContext> contextFactory) : IScanRepository
{
    public async Task<ScanCompositeProjectionSql?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Scans.AsNoTracking().FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<ScanCompositeProjectionSql?> GetOneByScanTypeStorageAndRepositoryId(
        string storageId, ScanType scanType, string repositoryId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // When several scans match, the newest StartTime is returned.
        return await context.Scans.AsNoTracking()
            .Where(s => s.StorageId == storageId
                        && s.ScanType == scanType
                        && s.AdditionalProperties != null
                        && s.AdditionalProperties.RepositoryId == repositoryId)
            .OrderByDescending(s => s.StartTime)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<PaginatedResult<ScanCompositeProjectionSql>> GetByPredicate(
        Expression<Func<ScanCompositeProjectionSql, bool>> predicate,
        QueryOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.Scans.AsNoTracking().Where(predicate);
        // The total is counted before sorting and paging, so it covers every match of the
        // predicate.
        var total = await query.CountAsync(cancellationToken);

        // StartTime is passed to QueryHelpers.Sort together with the options.
        query = QueryHelpers.Sort(query, options, s => s.StartTime);
        // Skip and take come from the options through QueryHelpers.Page.
        var (skip, take) = QueryHelpers.Page(options);
        var items = await query.Skip(skip).Take(take).ToListAsync(cancellationToken);

        // With total 30, skip 20 and 10 items, HasMoreItems is 30 < 30, which is false.
        return new PaginatedResult<ScanCompositeProjectionSql>
        {
            Items = items,
            TotalCount = total,
            HasMoreItems = skip + items.Count < total
        };
    }
}
