using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Models;

namespace Mddso.Common.Helpers.Files;

/// <summary>
/// Reads a scan's stored files and scan results page by page for the end-of-scan work: statistics,
/// blocked licences and SBOM reports.
/// </summary>
public interface IFileHelper
{
    /// <summary>
    /// One projection per top-level file of the scan (archive members are folded into their archive).
    /// </summary>
    IAsyncEnumerable<FileStatisticsProjection> StreamFileStatisticsProjections(string scanId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The ids of the blocked licences found in any file of the scan (archive members included), without
    /// repeats (ids compare ignoring case).
    /// </summary>
    Task<IReadOnlyCollection<string>> GetBlockedLicenseIds(string scanId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The SBOM findings of every file of the scan (archive members included), one item per file; null for
    /// a file without a result or without SBOM findings.
    /// </summary>
    IAsyncEnumerable<SbomInfo?> StreamSbomInfo(string scanId, CancellationToken cancellationToken = default);
}
