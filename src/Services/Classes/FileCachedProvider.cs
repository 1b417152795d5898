using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Caching.Distributed;
using Jalridex.Mddso.Api.Extensions;

namespace Jalridex.Mddso.Api.Services.Classes;

/// <summary>
/// Read-through cache of scanned files as <see cref="FileDto"/> (key "FileDto:{id}" in the
/// distributed cache). A miss reads the file with its engine result and, for an archive, its
/// extracted members; packages and archive-pending progress are not part of the cached entry.
/// Writers that change a file's outcome call InvalidateEntry.
/// </summary>
public sealed class FileCachedProvider(
    IFileAdvancedRepository fileRepository,
    IDistributedCache cache,
    ILogger<FileCachedProvider> logger) : DistributedCachedProvider<FileDto>(cache, logger)
{
    protected override async Task<FileDto?> Load(string id, CancellationToken cancellationToken)
    {
        var file = await fileRepository.GetArchiveFileWithScanResultById(id, cancellationToken);
        return file?.ToFileDtoWithArchive();
    }
}
