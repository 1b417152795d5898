/*
 * Reads per-file progress for one scan from the cache: the scan id is turned into a hash key, each
 * non-empty field name found under that key is treated as a file id, and the stored string for
 * that id is parsed into an ArchivePendingDto holding processed and total counts.
 */
using System.Globalization;
using Mddso.Common.Caching;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.caching;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

internal sealed class ArchivePendingHelper : CacheBase<ArchivePendingDto>
{
  private const string ProcessingSentinel = "processing";
  private const char ProgressSeparator = '/';

  public ArchivePendingHelper(ICacheServiceFactory cacheServiceFactory)
      : base(cacheServiceFactory)
  {
  }

  public async Task<IReadOnlyDictionary<string, ArchivePendingDto>> GetPendingFileProgressAsync(
      string scanId,
      CancellationToken cancellationToken)
  {
    var hashKey = Key(scanId);
    // Keys are compared ordinally, so file ids that differ only in case stay as separate entries;
    // an empty dictionary means no non-empty ids were found.
    var progress = new Dictionary<string, ArchivePendingDto>(StringComparer.Ordinal);

    await foreach (var fileId in Hash.GetKeysByPattern(hashKey, cancellationToken))
    {
      if (string.IsNullOrEmpty(fileId))
      {
        continue;
      }

      var rawValue = await Hash.HashGet<string>(hashKey, fileId, cancellationToken);

      progress[fileId] = ParseProgress(rawValue);
    }

    return progress;
  }

  private static ArchivePendingDto ParseProgress(string? rawValue)
  {
    // Worker vừa subscribe xong, chưa có event tiến độ nào -> fileId xuất hiện trong hash nhưng còn giá trị "processing"
    if (string.IsNullOrWhiteSpace(rawValue) ||
        rawValue.Equals(ProcessingSentinel, StringComparison.OrdinalIgnoreCase))
    {
      return new ArchivePendingDto(null, null);
    }

    // Only the exact shape "processed/total" is accepted: "3/10" gives (3, 10), but "3/10/2",
    // "-1/10" or " 3/10" fail, because NumberStyles.None allows no sign or whitespace.
    var parts = rawValue.Split(ProgressSeparator);
    if (parts.Length == 2 &&
        int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var processed) &&
        int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var total))
    {
      return new ArchivePendingDto(processed, total);
    }

    // Format không như kỳ vọng -> gửi Progress = null
    return new ArchivePendingDto(null, null);
  }
}
