using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Reads and writes scan statistics (one row per scan, keyed by the scan id).
/// </summary>
public interface IScanStatisticsRepository
{
    Task<ScanStatistics?> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the statistics; returns the stored row, or null when it could not be stored.
    /// </summary>
    Task<ScanStatistics?> Create(ScanStatistics statistics, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overwrites the stored row. Throws DbUpdateConcurrencyException when RowVersion is stale; returns
    /// false when no row was changed.
    /// </summary>
    Task<bool> Update(ScanStatistics statistics, CancellationToken cancellationToken = default);

    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
