/*
 * Collects the distinct CVE ids found in the core results of every file in one scan by paging
 * through the file repository until it reports no more items.
 */
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Extensions;

namespace Jalridex.Mddso.Api.MonitoredFiles;

public class ScanCveReader : IScanCveReader
{
    private readonly IFileAdvancedRepository _fileAdvancedRepository;
    private readonly ILogger<ScanCveReader> _logger;

    public ScanCveReader(IFileAdvancedRepository fileAdvancedRepository, ILogger<ScanCveReader> logger)
    {
        _fileAdvancedRepository = fileAdvancedRepository;
        _logger = logger;
    }

    public async Task<IReadOnlyCollection<string>> GetCveIds(string scanId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Pages of 1000 files are read until the repository reports no more.
            var ids = new List<string>();
            // The loop has no bound of its own; it ends only through the return or an exception.
            for (var page = 0; ; page++)
            {
                var result = await _fileAdvancedRepository.GetScanResultsByScanId(scanId, new QueryOptions(page, 1000, null, null, null, null), cancellationToken);

                // Files without a core result add nothing, and blank ids are dropped.
                ids.AddRange(result.Items
                    .Where(file => file.CoreResult is not null)
                    .SelectMany(file => file.CoreResult!.GetCVEs())
                    .Select(vulnerability => vulnerability.Id)
                    .Where(id => !string.IsNullOrWhiteSpace(id)));

                if (!result.HasMoreItems)
                {
                    // Duplicates across files and pages collapse without regard to case, keeping
                    // the spelling seen first; a scan with no CVEs yields an empty list.
                    return ids.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                }
            }
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Failed to read CVEs for scan {ScanId}", scanId);
            // Any failure is logged and passed on to the caller.
            throw;
        }
    }
}
