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
            // Only what this single query returns is read, and no further pages are requested.
            var result = await _fileAdvancedRepository.GetScanResultsByScanId(scanId, new QueryOptions(0, 1000, null, null, null, null), cancellationToken);

            var ids = new List<string>();
            ids.AddRange(result.Items
                .Where(file => file.CoreResult is not null)
                .SelectMany(file => file.CoreResult!.GetCVEs())
                .Select(vulnerability => vulnerability.Id)
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Distinct(StringComparer.OrdinalIgnoreCase));

            return ids;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Failed to read CVEs for scan {ScanId}", scanId);
            // Any failure is logged and passed on to the caller.
            throw;
        }
    }
}
