using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Files of scans joined with the scanning engine's results. Paged reads take 0-based pages
/// (QueryOptions); null options mean every row. Search matches name or path, ignoring case;
/// SortBy names a file field (path by default).
/// </summary>
public interface IFileAdvancedRepository
{
    /// <summary>
    /// Every file of the scan (archive members included) with its result.
    /// </summary>
    Task<PaginatedResult<FileWithScanResult>> GetScanResultsByScanId(
        string scanId, QueryOptions? options, CancellationToken cancellationToken = default);

    /// <summary>
    /// The scan's files with their results: top-level files only, or with the files extracted
    /// from archives too when <paramref name="includeArchiveMembers"/> is set.
    /// </summary>
    Task<PaginatedResult<FileWithScanResult>> GetFilesWithScanFindingsByScanId(
        string scanId, QueryOptions? options, bool includeArchiveMembers, CancellationToken cancellationToken = default);

    /// <summary>
    /// The engine's result with this data id, or null.
    /// </summary>
    Task<CoreScanResultRest?> GetFileScanResult(string scanResultId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The results of the files extracted from the archive whose result has this data id.
    /// </summary>
    Task<PaginatedResult<CoreScanResultRest>> GetFilesInArchiveResults(
        string scanResultId, QueryOptions? options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Totals of one scan from its files and statistics (all zero for an unknown scan).
    /// </summary>
    Task<ScanSummary> GetScanSummaryByScanId(string scanId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The file with its result and the results of its extracted files, or null.
    /// </summary>
    Task<ArchiveFileWithScanResult?> GetArchiveFileWithScanResultById(string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The scan's top-level files, each with its result and its extracted files' results.
    /// </summary>
    Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultByScanId(
        string scanId, QueryOptions? options, CancellationToken cancellationToken = default);
}
