using System.Linq.Expressions;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories.Generics;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Reads rows of the "scans" table.
/// </summary>
public interface IScanRepository
{
    Task<ScanCompositeProjectionSql?> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// The newest scan of this type on this storage for this repository, or null.
    /// </summary>
    Task<ScanCompositeProjectionSql?> GetOneByScanTypeStorageAndRepositoryId(
        string storageId, ScanType scanType, string repositoryId, CancellationToken cancellationToken = default);

    /// <summary>
    /// One page of the scans matching the predicate, newest first unless options name a sort.
    /// </summary>
    Task<PaginatedResult<ScanCompositeProjectionSql>> GetByPredicate(
        Expression<Func<ScanCompositeProjectionSql, bool>> predicate,
        QueryOptions? options = null,
        CancellationToken cancellationToken = default);
}
