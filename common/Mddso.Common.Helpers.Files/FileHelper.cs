/*
 * Reads a scan's files from the repository in pages of PageSize and hands them out one at a time,
 * so a large scan is never held in memory at once. Statistics come from the archive-file query,
 * where members are nested inside their archive, and licences and SBOM data come from the flat
 * result query. The static mapping turns each stored file and its result into the statistics
 * projection.
 */
using System.Runtime.CompilerServices;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Extensions;
using Mddso.Common.Models;

namespace Mddso.Common.Helpers.Files;

/// <inheritdoc cref="IFileHelper" />
public sealed class FileHelper(IFileAdvancedRepository fileRepository) : IFileHelper
{
    /// <summary>
    /// Files read per repository page.
    /// </summary>
    public const int PageSize = 200;

    public async IAsyncEnumerable<FileStatisticsProjection> StreamFileStatisticsProjections(string scanId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Because this is an async iterator, the check throws on the first MoveNextAsync, not when
        // the method is called.
        ArgumentException.ThrowIfNullOrEmpty(scanId);
        for (var page = 0; ; page++)
        {
            var files = await fileRepository.GetArchiveFilesWithScanResultByScanId(
                scanId, new QueryOptions(page, PageSize), cancellationToken);
            foreach (var file in files.Items)
            {
                yield return ToStatisticsProjection(file);
            }

            // The empty-page check ends the loop even if the repository keeps reporting more
            // items.
            if (!files.HasMoreItems || files.Items.Count == 0)
            {
                yield break;
            }
        }
    }

    public async Task<IReadOnlyCollection<string>> GetBlockedLicenseIds(string scanId,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(scanId);
        var ids = new List<string>();
        // The comparison ignores case, so when "MIT" comes before "mit", only "MIT" is kept.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        await foreach (var file in StreamFiles(scanId, cancellationToken))
        {
            // A file without a result, or with no blocked list, contributes nothing.
            foreach (var license in file.CoreResult?.GetLicenses().Blocked ?? [])
            {
                if (!string.IsNullOrEmpty(license.Id) && seen.Add(license.Id))
                {
                    ids.Add(license.Id);
                }
            }
        }

        return ids;
    }

    public async IAsyncEnumerable<SbomInfo?> StreamSbomInfo(string scanId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(scanId);
        await foreach (var file in StreamFiles(scanId, cancellationToken))
        {
            // The null is still yielded, so a caller sees one item per file.
            yield return file.CoreResult?.SbomInfo;
        }
    }

    /// <summary>
    /// Every file of the scan, archive members included, with its result.
    /// </summary>
    private async IAsyncEnumerable<FileWithScanResult> StreamFiles(string scanId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Pages are requested from 0 upward until a short answer, as in
        // StreamFileStatisticsProjections.
        for (var page = 0; ; page++)
        {
            var files = await fileRepository.GetScanResultsByScanId(scanId, new QueryOptions(page, PageSize),
                cancellationToken);
            foreach (var file in files.Items)
            {
                yield return file;
            }

            if (!files.HasMoreItems || files.Items.Count == 0)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// The statistics view of a top-level file and its extracted files.
    /// </summary>
    public static FileStatisticsProjection ToStatisticsProjection(ArchiveFileWithScanResult file)
    {
        ArgumentNullException.ThrowIfNull(file);
        var result = file.CoreResult;
        // Without a core result, the file reads as not malware, without secrets and with an empty
        // vulnerability list.
        return new FileStatisticsProjection
        {
            Id = file.Id,
            ProcessingState = ToStatisticsState(file.ProcessingState),
            HasCoreResult = result != null,
            IsMalware = result?.IsMalware() ?? false,
            HasSecrets = result?.HasSecrets() ?? false,
            Vulnerabilities = result == null ? [] : ToVulnerabilities(result),
            ExtractedFiles = (file.ExtractedFiles ?? [])
                .Select(member => new FileStatisticsExtractedFile
                {
                    Id = member.Id,
                    Vulnerabilities = member.CoreResult == null ? null : ToVulnerabilities(member.CoreResult)
                })
                .ToList()
        };
    }

    private static List<FileStatisticsVulnerability> ToVulnerabilities(CoreScanResultRest result) =>
        result.GetCVEs()
            .Select(v => new FileStatisticsVulnerability { Id = v.Id, Severity = v.Severity })
            .ToList();

    /// <summary>
    /// Any state that is not one of the six listed, including one still being processed, counts as
    /// unfinished.
    /// </summary>
    private static int ToStatisticsState(ProcessingState state) => state switch
    {
        ProcessingState.Failure or ProcessingState.Error => FileStatisticsProjection.Failed,
        ProcessingState.Success or ProcessingState.Threat => FileStatisticsProjection.Completed,
        ProcessingState.Stopped or ProcessingState.Cancelled => FileStatisticsProjection.Stopped,
        _ => FileStatisticsProjection.Unfinished
    };
}
