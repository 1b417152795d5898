using System.Linq.Expressions;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Scan queries by filter expressions on the "scans" table. Filters may be built with LinqKit
/// (And/Or/PredicateBuilder); they are expanded before translation. Lists are newest first.
/// </summary>
public interface IScanAdvancedRepository
{
    /// <summary>
    /// The name to pass to <see cref="CreateCustomFilter"/> to filter by storage (service) id.
    /// </summary>
    string StorageIdFieldName { get; }

    /// <summary>
    /// s => s.[fieldName] == value, for a string property of the scan row (any case of its name).
    /// </summary>
    Expression<Func<ScanCompositeProjectionSql, bool>> CreateCustomFilter(string fieldName, string? value);

    /// <summary>
    /// Both filters (AND); a null existing filter gives the new one.
    /// </summary>
    Expression<Func<ScanCompositeProjectionSql, bool>> AddCustomFilter(
        Expression<Func<ScanCompositeProjectionSql, bool>>? filters,
        Expression<Func<ScanCompositeProjectionSql, bool>> filter);

    Task<List<ScanCompositeBase.ScanComposite>> GetScansByCustomFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default);

    Task<int> CountByCustomFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default);

    /// <summary>
    /// The scans with these ids (each once; unknown ids are skipped).
    /// </summary>
    Task<List<ScanCompositeBase.ScanComposite>> GetScansByIds(
        IEnumerable<string> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// The matching scans with their statistics and, for direct-file scans, their top-level file count.
    /// </summary>
    Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetScansByCustomFiltersWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default);

    /// <summary>
    /// One page of the matching scans with statistics: <paramref name="offset"/> rows skipped, at most
    /// <paramref name="limit"/> returned (0 gives only the count). <paramref name="sortBy"/> names a
    /// scan column or one of name, status, type, priority, service, repository, workflow, endTime
    /// (start time otherwise); <paramref name="search"/> matches id, name, repository, reference,
    /// workflow or service name, ignoring case.
    /// </summary>
    Task<PaginatedResult<ScanCompositeBase.ScanCompositeWithStatistics>> GetScansPageByCustomFiltersWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters,
        int offset,
        int limit,
        bool ascending,
        string? sortBy,
        string? search,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Among the matching scans, the newest one of each repository of each storage, with statistics.
    /// Scans without a repository id are left out.
    /// </summary>
    Task<List<ScanCompositeBase.ScanCompositeWithStatistics>> GetLatestScanForRepositoryWithStatistics(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default);

    /// <summary>
    /// Among the matching scans, the id of the newest one for each storage, repository and reference (branch/tag).
    /// </summary>
    Task<List<string>> GetLatestScanIdsPerRepoBranch(
        Expression<Func<ScanCompositeProjectionSql, bool>> filters, CancellationToken cancellationToken = default);

    Task<List<ScanCompositeBase.ScanComposite>> GetRealTimeScansForStorage(
        string storageId, CancellationToken cancellationToken = default);

    Task<List<ScanCompositeBase.ScanComposite>> GetRealTimeScansForWorkflow(
        string workflowId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The newest real-time scan of this repository, or null.
    /// </summary>
    Task<ScanCompositeBase.ScanComposite?> GetRealTimeScanForRepository(
        string repositoryId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the scan's extension properties; the number of rows changed (0 when unknown).
    /// </summary>
    Task<int> UpdateScanAdditionalProperties(
        string scanId, AdditionalProperties? additionalProperties, CancellationToken cancellationToken = default);
}
