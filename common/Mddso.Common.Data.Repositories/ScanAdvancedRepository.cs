/*
 * Reads and updates scan rows for filtered lists, counts, pages and latest-per-repository views,
 * and turns the stored projections into composites. Callers build predicates with
 * CreateCustomFilter and AddCustomFilter. Every filtered query then goes through Scans, which
 * expands the LinqKit-combined expression and reads without tracking. Querying methods open their
 * own short-lived context from the factory and dispose it before returning. Methods that return
 * statistics include ScanStatistics and pass the rows through WithStatistics, which runs one extra
 * grouped file query, and only when direct-file scans are among the rows.
 */
using System.Linq.Expressions;
using System.Reflection;
using LinqKit;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="IScanAdvancedRepository" />
public sealed class ScanAdvancedRepository(IDbContextFactory<CommonDbContext> contextFactory) : IScanAdvancedRepository
{
    /// <summary>
    /// AdditionalProperties.ProtocolType of scans of files uploaded directly.
    /// </summary>
    public const string DirectFileProtocolType = "DirectFile";

    /// <summary>
    /// Gives the exact property name, so it can be passed as fieldName to CreateCustomFilter to
    /// filter by storage.
    /// </summary>
    public string StorageIdFieldName => nameof(ScanCompositeProjectionSql.StorageId);

    public Expression<Func<ScanCompositeProjectionSql, bool>> CreateCustomFilter(string fieldName, string? value)
    {
        // The lookup ignores case, so "storageid" resolves to StorageId; an unknown name throws
        // ArgumentException before any query is built.
        var property = typeof(ScanCompositeProjectionSql).GetProperty(fieldName,
                           BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                       ?? throw new ArgumentException($"Scans have no field '{fieldName}'.", nameof(fieldName));
        // Only mapped string properties are allowed, because the filter reads the column through
        // EF.Property<string?>, which needs a real text column to translate.
        if (property.PropertyType != typeof(string) || property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute>() != null)
        {
            throw new ArgumentException($"Scan field '{fieldName}' is not a stored text field.", nameof(fieldName));
        }

        // Takes the casing from the reflected property, so "storageid" becomes "StorageId" as
        // EF.Property requires. The lambda captures only this string.
        var name = property.Name;
        // The captured value becomes a query parameter. A null value matches rows whose column is
        // null under EF Core's default null semantics.
        return s => EF.Property<string?>(s, name) == value;
    }

    /// <summary>
    /// With no earlier filters the new one is returned alone. Otherwise LinqKit's And joins them
    /// with an invocation that Scans later inlines through Expand.
    /// </summary>
    public Expression<Func<ScanCompositeProjectionSql, bool>> AddCustomFilter(
        Expression<Func<ScanCompositeProjectionSql, bool>>? filters,
        Expression<Func<ScanCompositeProjectionSql, bool>> filter) =>
        filters == null ? filter : filters.And(filter);

    public async Task<List<ScanCompositeBase.ScanComposite>> GetScansByCustomFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Sorting happens in the database, newest StartTime first; conversion to composites runs
        // in memory afterwards.
        var rows = await Scans(context, filters).OrderByDescending(s => s.StartTime).ToListAsync(cancellationToken);
        return rows.Select(ToComposite).ToList();
    }

    public async Task<int> CountByCustomFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await Scans(context, filters).CountAsync(cancellationToken);
    }

    public async Task<List<ScanCompositeBase.ScanComposite>> GetScansByIds(
        IEnumerable<string> ids, CancellationToken cancellationToken = default)
    {
        // Duplicates are dropped, so ["a","a","b"] queries ["a","b"]. An empty input returns an
        // empty list without opening a context.
        var idList = ids.Distinct().ToList();
        return idList.Count == 0 ? [] : await GetScansByCustomFilters(s => idList.Contains(s.Id), cancellationToken);
    }

    public async Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetScansByCustomFiltersWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Including ScanStatistics loads each scan's statistics in the same query, for
        // WithStatistics to build the composites.
        var rows = await Scans(context, filters).Include(s => s.ScanStatistics)
            .OrderByDescending(s => s.StartTime)
            .ToListAsync(cancellationToken);
        return await WithStatistics(context, rows, cancellationToken);
    }

    public async Task<PaginatedResult<ScanCompositeBase.ScanCompositeWithStatistics>> GetScansPageByCustomFiltersWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters,
        int offset,
        int limit,
        bool ascending,
        string? sortBy,
        string? search,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = Scans(context, filters);
        // A null, empty or whitespace search adds no condition.
        if (!string.IsNullOrWhiteSpace(search))
        {
            // The search is trimmed and wrapped in %, so " abc " becomes "%abc%". PostgreSQL ILIKE
            // then matches it as a case-insensitive substring.
            var pattern = $"%{search.Trim()}%";
            // Null text fields are coalesced to the empty string so they simply fail to match. The
            // AdditionalProperties fields are only read when that object exists.
            query = query.Where(s =>
                EF.Functions.ILike(s.Id, pattern)
                || EF.Functions.ILike(s.Name ?? string.Empty, pattern)
                || (s.AdditionalProperties != null && (
                    EF.Functions.ILike(s.AdditionalProperties.RepositoryName ?? string.Empty, pattern)
                    || EF.Functions.ILike(s.AdditionalProperties.RepositoryReference ?? string.Empty, pattern)
                    || EF.Functions.ILike(s.AdditionalProperties.WorkflowName ?? string.Empty, pattern)
                    || EF.Functions.ILike(s.AdditionalProperties.ServiceName ?? string.Empty, pattern))));
        }

        // The total is counted after the filters and the search but before sorting and paging, so
        // it is the full match count.
        var total = await query.CountAsync(cancellationToken);
        // A limit of zero or less returns only the count. For example, offset 0 with a total of 3
        // gives no items and HasMoreItems true.
        if (limit <= 0)
        {
            return new PaginatedResult<ScanCompositeBase.ScanCompositeWithStatistics>
            {
                Items = [],
                TotalCount = total,
                HasMoreItems = Math.Max(offset, 0) < total
            };
        }

        // A negative offset is clamped to 0 before it is used as the skip count.
        var skip = Math.Max(offset, 0);
        var rows = await Sort(query, sortBy, ascending)
            .Include(s => s.ScanStatistics)
            .Skip(skip)
            .Take(limit)
            .ToListAsync(cancellationToken);

        // HasMoreItems compares the end of this page with the total. With total 25, skip 20 and 5
        // rows, 25 < 25 is false; with skip 10 and 10 rows, 20 < 25 is true.
        return new PaginatedResult<ScanCompositeBase.ScanCompositeWithStatistics>
        {
            Items = await WithStatistics(context, rows, cancellationToken),
            TotalCount = total,
            HasMoreItems = skip + rows.Count < total
        };
    }

    public async Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetLatestScanForRepositoryWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Only key columns of scans that have a RepositoryId are fetched; grouping runs in memory
        // on this small list.
        var keys = await Scans(context, filters)
            .Where(s => s.AdditionalProperties != null && s.AdditionalProperties.RepositoryId != null)
            .Select(s => new { s.Id, s.StorageId, s.AdditionalProperties!.RepositoryId, s.StartTime })
            .ToListAsync(cancellationToken);
        // One scan is kept per (StorageId, RepositoryId): the latest StartTime wins, and ties go
        // to the larger Id by ordinal order. Scans at 10:00 and 11:00 for the same pair yield the
        // 11:00 one.
        var latestIds = keys
            .GroupBy(k => (k.StorageId, k.RepositoryId))
            .Select(g => g.OrderByDescending(k => k.StartTime).ThenByDescending(k => k.Id, StringComparer.Ordinal).First().Id)
            .ToList();

        // Full rows are loaded by the chosen ids. The filters are not applied again, since the ids
        // already came from the filtered set; an empty id list yields no rows.
        var rows = await context.Scans.AsNoTracking().Include(s => s.ScanStatistics)
            .Where(s => latestIds.Contains(s.Id))
            .OrderByDescending(s => s.StartTime)
            .ToListAsync(cancellationToken);
        return await WithStatistics(context, rows, cancellationToken);
    }

    public async Task<List<string>> GetLatestScanIdsPerRepoBranch(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Scans without AdditionalProperties are kept here with null repository and reference
        // keys, so per storage they form one group of their own.
        var keys = await Scans(context, filters)
            .Select(s => new
            {
                s.Id,
                s.StorageId,
                RepositoryId = s.AdditionalProperties == null ? null : s.AdditionalProperties.RepositoryId,
                Reference = s.AdditionalProperties == null ? null : s.AdditionalProperties.RepositoryReference,
                s.StartTime
            })
            .ToListAsync(cancellationToken);
        // Groups by storage, repository and reference, so two branches of one repository give two
        // ids. Within a group the newest StartTime wins, with the larger Id breaking ties.
        return keys
            .GroupBy(k => (k.StorageId, k.RepositoryId, k.Reference))
            .Select(g => g.OrderByDescending(k => k.StartTime).ThenByDescending(k => k.Id, StringComparer.Ordinal).First().Id)
            .ToList();
    }

    /// <summary>
    /// Real-time scans of one storage, newest first, through the shared filtered path.
    /// </summary>
    public Task<List<ScanCompositeBase.ScanComposite>> GetRealTimeScansForStorage(
        string storageId, CancellationToken cancellationToken = default) =>
        GetScansByCustomFilters(s => s.ScanType == ScanType.RealTime && s.StorageId == storageId, cancellationToken);

    /// <summary>
    /// The scan's own WorkflowId decides the match. AdditionalProperties.WorkflowId is checked only
    /// when that column is null.
    /// </summary>
    public Task<List<ScanCompositeBase.ScanComposite>> GetRealTimeScansForWorkflow(
        string workflowId, CancellationToken cancellationToken = default) =>
        GetScansByCustomFilters(s => s.ScanType == ScanType.RealTime
                                     && (s.WorkflowId == workflowId
                                         || (s.WorkflowId == null && s.AdditionalProperties != null
                                             && s.AdditionalProperties.WorkflowId == workflowId)),
            cancellationToken);

    public async Task<ScanCompositeBase.ScanComposite?> GetRealTimeScanForRepository(
        string repositoryId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Takes the newest real-time scan for the repository across every storage.
        var row = await context.Scans.AsNoTracking()
            .Where(s => s.ScanType == ScanType.RealTime
                        && s.AdditionalProperties != null
                        && s.AdditionalProperties.RepositoryId == repositoryId)
            .OrderByDescending(s => s.StartTime)
            .FirstOrDefaultAsync(cancellationToken);
        // The row is null when no scan matches, and it is passed to the converter as is.
        return ScanCompositeBase.ConvertScanProjectionToScanComposite(row);
    }

    public async Task<int> UpdateScanAdditionalProperties(
        string scanId, AdditionalProperties? additionalProperties, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The scan is loaded tracked, with no AsNoTracking, so that its entry state can be set
        // before saving.
        var scan = await context.Scans.FirstOrDefaultAsync(s => s.Id == scanId, cancellationToken);
        if (scan == null)
        {
            // An unknown scan id returns 0 without writing anything.
            return 0;
        }

        scan.AdditionalProperties = additionalProperties;
        // Also counts a write that changes nothing, so an unchanged update is not read as a failure.
        context.Entry(scan).State = EntityState.Modified;
        // Collapses the saved-row count to 1 or 0.
        return await context.SaveChangesAsync(cancellationToken) > 0 ? 1 : 0;
    }

    /// <summary>
    /// Expand inlines the LinqKit invocations made by AddCustomFilter so that EF Core can translate
    /// the combined predicate. Rows are read without tracking.
    /// </summary>
    private static IQueryable<ScanCompositeProjectionSql> Scans(CommonDbContext context,
        Expression<Func<ScanCompositeProjectionSql, bool>> filters) =>
        context.Scans.AsNoTracking().Where(filters.Expand());

    private static ScanCompositeBase.ScanComposite ToComposite(ScanCompositeProjectionSql row) =>
        ScanCompositeBase.ConvertScanProjectionToScanComposite(row);

    /// <summary>
    /// The sort key is trimmed and lower-cased and matched against its aliases; a null or unknown
    /// key sorts by StartTime.
    /// </summary>
    private static IQueryable<ScanCompositeProjectionSql> Sort(IQueryable<ScanCompositeProjectionSql> query,
        string? sortBy, bool ascending)
    {
        // Picks ascending or descending once, and every sort key below uses that choice.
        IOrderedQueryable<ScanCompositeProjectionSql> Order<TKey>(Expression<Func<ScanCompositeProjectionSql, TKey>> key) =>
            ascending ? query.OrderBy(key) : query.OrderByDescending(key);

        var ordered = sortBy?.Trim().ToLowerInvariant() switch
        {
            "name" => Order(s => s.Name),
            "status" or "state" or "scanningstate" => Order(s => s.ScanningState),
            "type" or "trigger" or "triggertype" or "scantype" => Order(s => s.ScanType),
            "priority" => Order(s => s.Priority),
            "service" or "storage" or "storageid" => Order(s => s.StorageId),
            "servicename" => Order(s => s.AdditionalProperties!.ServiceName),
            "repository" or "repositoryname" => Order(s => s.AdditionalProperties!.RepositoryName),
            "workflow" or "workflowname" => Order(s => s.AdditionalProperties!.WorkflowName),
            "endtime" or "stoptime" => Order(s => s.StopTime),
            "id" => Order(s => s.Id),
            _ => Order(s => s.StartTime)
        };
        // Id descending breaks ties whatever the main direction, so rows with equal keys keep one
        // order from page to page.
        return ordered.ThenByDescending(s => s.Id);
    }

    /// <summary>
    /// Composites with statistics; direct-file scans also get their top-level file count and, when
    /// there is one file, its name.
    /// </summary>
    private static async Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> WithStatistics(
        CommonDbContext context, List<ScanCompositeProjectionSql> rows, CancellationToken cancellationToken)
    {
        // Direct-file scans are recognized by their ProtocolType.
        var directIds = rows
            .Where(r => r.AdditionalProperties?.ProtocolType == DirectFileProtocolType)
            .Select(r => r.Id)
            .ToList();

        // Counts top-level files (ParentId null) of those scans in one grouped query, skipped when
        // there are none. Max(Name) is only used when the count is 1, where it is that file's
        // name.
        var directFiles = directIds.Count == 0
            ? new Dictionary<string, (int Count, string? Name)>()
            : (await context.Files.AsNoTracking()
                .Where(f => directIds.Contains(f.ScanId) && f.ParentId == null)
                .GroupBy(f => f.ScanId)
                .Select(g => new { ScanId = g.Key, Count = g.Count(), Name = g.Max(f => f.Name) })
                .ToListAsync(cancellationToken))
            .ToDictionary(x => x.ScanId, x => (x.Count, x.Name));

        return rows.Select(row =>
        {
            // A scan with 3 top-level files gets count 3 and no name; with 1 file it gets count 1
            // and that file's name.
            if (directFiles.TryGetValue(row.Id, out var files))
            {
                return ScanCompositeBase.ConvertScanProjectionToScanCompositeWithStatistics(row, files.Count,
                    files.Count == 1 ? files.Name : null);
            }

            // A direct-file scan with no top-level files gets 0. Any other scan gets a null count.
            return ScanCompositeBase.ConvertScanProjectionToScanCompositeWithStatistics(row,
                directIds.Contains(row.Id) ? 0 : null);
        }).ToList();
    }
}
