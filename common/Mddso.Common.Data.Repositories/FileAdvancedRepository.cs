/*
 * Reads a scan's files and joins each file to the scanning engine's result, which is stored as
 * JSON in a separate table. A public method builds a filtered file query, and Page adds search,
 * ordering, a total count and skip/take. LoadResults then fetches the JSON for just those rows in
 * one query keyed by result id. ToFileWithScanResult maps each file, and Deserialize parses its
 * JSON, logging a warning and yielding null when the JSON is unreadable. Archive views run a
 * second query for direct children whose ParentId is one of the page's file ids. Each public
 * method uses its own context.
 */
using System.Text.Json;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="IFileAdvancedRepository" />
public sealed class FileAdvancedRepository(
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<FileAdvancedRepository> logger) : IFileAdvancedRepository
{
    /// <summary>
    /// Engine results are read as the engine's REST API writes them (web JSON conventions).
    /// </summary>
    private static readonly JsonSerializerOptions ResultJsonOptions = new(JsonSerializerDefaults.Web);

    public async Task<PaginatedResult<FileWithScanResult>> GetScanResultsByScanId(
        string scanId, QueryOptions? options, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // No ParentId filter here, so files extracted from archives are paged together with
        // top-level files.
        var (files, total, hasMore) = await Page(context.Files.AsNoTracking().Where(f => f.ScanId == scanId), options,
            cancellationToken);
        // Results are loaded after paging, so only the current page's JSON is read.
        var results = await LoadResults(context, files, cancellationToken);
        return Result(files.Select(f => ToFileWithScanResult<FileWithScanResult>(f, results)).ToList(), total, hasMore);
    }

    public async Task<PaginatedResult<FileWithScanResult>> GetFilesWithScanFindingsByScanId(
        string scanId, QueryOptions? options, bool includeArchiveMembers, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.Files.AsNoTracking().Where(f => f.ScanId == scanId);
        if (!includeArchiveMembers)
        {
            // A null ParentId marks a top-level file; files extracted from an archive carry their
            // archive's id.
            query = query.Where(f => f.ParentId == null);
        }

        var (files, total, hasMore) = await Page(query, options, cancellationToken);
        var results = await LoadResults(context, files, cancellationToken);
        return Result(files.Select(f => ToFileWithScanResult<FileWithScanResult>(f, results)).ToList(), total, hasMore);
    }

    public async Task<CoreScanResultRest?> GetFileScanResult(string scanResultId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var json = await context.FileScanResults.AsNoTracking()
            .Where(r => r.Id == scanResultId)
            .Select(r => r.Result)
            .FirstOrDefaultAsync(cancellationToken);
        // Null when no result row has this id, and also when the stored JSON cannot be parsed.
        return json == null ? null : Deserialize(scanResultId, json);
    }

    public async Task<PaginatedResult<CoreScanResultRest>> GetFilesInArchiveResults(
        string scanResultId, QueryOptions? options, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // archiveIds is not run here; it is composed into the members query as a subquery, so the
        // whole lookup executes as one SQL statement.
        var archiveIds = context.Files.Where(f => f.ScanResultId == scanResultId).Select(f => f.Id);
        // Only direct children of those archives whose result row exists are counted and paged.
        // Children whose JSON fails to parse are dropped later, so Items can be shorter than the
        // page while TotalCount still includes them.
        var members = context.Files.AsNoTracking()
            .Where(f => f.ParentId != null && archiveIds.Contains(f.ParentId) && f.ScanResultId != null
                        && context.FileScanResults.Any(r => r.Id == f.ScanResultId));
        var (files, total, hasMore) = await Page(members, options, cancellationToken);
        var results = await LoadResults(context, files, cancellationToken);
        // TryGetValue guards against result ids without a row, and OfType drops the nulls left by
        // missing or unreadable results.
        var items = files
            .Select(f => results.TryGetValue(f.ScanResultId!, out var json) ? Deserialize(f.ScanResultId!, json) : null)
            .OfType<CoreScanResultRest>()
            .ToList();
        return new PaginatedResult<CoreScanResultRest> { Items = items, TotalCount = total, HasMoreItems = hasMore };
    }

    public async Task<ScanSummary> GetScanSummaryByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Grouping every row under the constant 1 makes both counts come from one query; a scan
        // with no files yields no group, so fileCounts is null and both counts become 0.
        var fileCounts = await context.Files.AsNoTracking()
            .Where(f => f.ScanId == scanId)
            .GroupBy(f => 1)
            .Select(g => new
            {
                Total = g.Count(),
                Blocked = g.Count(f => f.ProcessingState == FileProcessingState.Blocked)
            })
            .FirstOrDefaultAsync(cancellationToken);
        // Statistics rows share the scan's id; when none exists, every figure below falls back to
        // 0 and the license lists to empty lists.
        var statistics = await context.ScanStatistics.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == scanId, cancellationToken);

        return new ScanSummary
        {
            TotalFiles = fileCounts?.Total ?? 0,
            BlockedFiles = fileCounts?.Blocked ?? 0,
            MalwareFiles = statistics?.InfectedFiles ?? 0,
            SecretFiles = statistics?.FilesWithSecrets ?? 0,
            Critical = statistics?.Critical ?? 0,
            High = statistics?.High ?? 0,
            Medium = statistics?.Medium ?? 0,
            Low = statistics?.Low ?? 0,
            Unknown = statistics?.Unknown ?? 0,
            TotalPackages = statistics?.TotalPackages ?? 0,
            VulnerablePackages = statistics?.PackagesWithVulnerabilities ?? 0,
            AllowedLicenses = statistics?.AllowedLicenses?.ToList() ?? [],
            BlockedLicenses = statistics?.BlockedLicenses?.ToList() ?? []
        };
    }

    public async Task<ArchiveFileWithScanResult?> GetArchiveFileWithScanResultById(string fileId,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var file = await context.Files.AsNoTracking().FirstOrDefaultAsync(f => f.Id == fileId, cancellationToken);
        if (file == null)
        {
            return null;
        }

        // One file goes in, so exactly one view comes back.
        return (await WithExtractedFiles(context, [file], cancellationToken)).Single();
    }

    public async Task<PaginatedResult<ArchiveFileWithScanResult>> GetArchiveFilesWithScanResultByScanId(
        string scanId, QueryOptions? options, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Only top-level files are paged; their extracted files are attached by WithExtractedFiles
        // and do not count toward the total.
        var (files, total, hasMore) = await Page(
            context.Files.AsNoTracking().Where(f => f.ScanId == scanId && f.ParentId == null), options, cancellationToken);
        return Result(await WithExtractedFiles(context, files, cancellationToken), total, hasMore);
    }

    /// <summary>
    /// Top-level views of <paramref name="files"/>, each with its extracted files that have a result.
    /// </summary>
    private async Task<List<ArchiveFileWithScanResult>> WithExtractedFiles(CommonDbContext context, List<File> files,
        CancellationToken cancellationToken)
    {
        // Direct children of every given file are fetched in one query, ordered by path and then
        // id so each ExtractedFiles list has a stable order; children without a ScanResultId are
        // skipped.
        var ids = files.Select(f => f.Id).ToList();
        var members = await context.Files.AsNoTracking()
            .Where(f => f.ParentId != null && ids.Contains(f.ParentId) && f.ScanResultId != null)
            .OrderBy(f => f.Path).ThenBy(f => f.Id)
            .ToListAsync(cancellationToken);
        // Parents and children share a single result lookup.
        var results = await LoadResults(context, files.Concat(members), cancellationToken);
        // Children whose result row is missing are dropped. The lookup yields an empty sequence
        // for a parent with no children, so ExtractedFiles becomes an empty list rather than null.
        var membersByParent = members
            .Where(m => results.ContainsKey(m.ScanResultId!))
            .Select(m => ToFileWithScanResult<FileWithScanResult>(m, results))
            .ToLookup(m => m.ParentId!);

        return files.Select(f =>
        {
            var archive = ToFileWithScanResult<ArchiveFileWithScanResult>(f, results);
            archive.ExtractedFiles = membersByParent[f.Id].ToList();
            return archive;
        }).ToList();
    }

    private static async Task<Dictionary<string, string>> LoadResults(CommonDbContext context, IEnumerable<File> files,
        CancellationToken cancellationToken)
    {
        // Null ids are removed and duplicates collapsed before the IN list is built, e.g. [a,
        // null, a] becomes [a].
        var resultIds = files.Select(f => f.ScanResultId).OfType<string>().Distinct().ToList();
        // With no ids, the database is not queried at all.
        if (resultIds.Count == 0)
        {
            return [];
        }

        return await context.FileScanResults.AsNoTracking()
            .Where(r => resultIds.Contains(r.Id))
            .ToDictionaryAsync(r => r.Id, r => r.Result, cancellationToken);
    }

    /// <summary>
    /// Generic, so the same mapping fills both FileWithScanResult and ArchiveFileWithScanResult.
    /// CoreResult stays null when the file has no result id, the id has no loaded row, or the JSON
    /// cannot be parsed.
    /// </summary>
    private T ToFileWithScanResult<T>(File file, IReadOnlyDictionary<string, string> results)
        where T : FileWithScanResult, new() =>
        new()
        {
            Id = file.Id,
            ScanId = file.ScanId,
            ParentId = file.ParentId,
            Name = file.Name,
            Path = file.Path,
            Hash = file.Hash,
            Size = file.Size,
            IsArchive = file.IsArchive,
            ProcessingState = ToProcessingState(file.ProcessingState),
            StartTime = file.StartTime,
            ScanResultId = file.ScanResultId,
            CoreResult = file.ScanResultId != null && results.TryGetValue(file.ScanResultId, out var json)
                ? Deserialize(file.ScanResultId, json)
                : null
        };

    /// <summary>
    /// The stored file state as the product's processing state.
    /// </summary>
    public static ProcessingState ToProcessingState(FileProcessingState state) => state switch
    {
        FileProcessingState.Pending => ProcessingState.Pending,
        FileProcessingState.InProgress => ProcessingState.Processing,
        FileProcessingState.Available => ProcessingState.Success,
        FileProcessingState.Blocked => ProcessingState.Threat,
        FileProcessingState.FailedRemediation => ProcessingState.Failure,
        FileProcessingState.Failed => ProcessingState.Error,
        _ => ProcessingState.Pending
    };

    private CoreScanResultRest? Deserialize(string scanResultId, string json)
    {
        try
        {
            // Web defaults read camelCase property names case-insensitively.
            return JsonSerializer.Deserialize<CoreScanResultRest>(json, ResultJsonOptions);
        }
        catch (JsonException e)
        {
            // Only JsonException is caught; one unreadable result becomes null instead of failing
            // the whole list, and any other exception propagates.
            logger.LogWarning(e, "Stored scan result {ScanResultId} is not readable", scanResultId);
            return null;
        }
    }

    private static async Task<(List<File> Files, int Total, bool HasMore)> Page(IQueryable<File> query,
        QueryOptions? options, CancellationToken cancellationToken)
    {
        // Whitespace-only or absent search leaves the query unfiltered; otherwise the trimmed text
        // must appear in the name or path, ignoring case.
        if (!string.IsNullOrWhiteSpace(options?.Search))
        {
            var pattern = $"%{options.Search.Trim()}%";
            query = query.Where(f => EF.Functions.ILike(f.Name ?? string.Empty, pattern)
                                     || EF.Functions.ILike(f.Path ?? string.Empty, pattern));
        }

        // SortBy is matched case-insensitively to a File property name, and only value-type or
        // string properties qualify, e.g. "size" becomes "Size". An unknown or non-scalar name
        // falls back to ordering by Path.
        var sortName = options?.SortBy is { Length: > 0 } sortBy
            ? typeof(File).GetProperties().FirstOrDefault(p =>
                string.Equals(p.Name, sortBy, StringComparison.OrdinalIgnoreCase)
                && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))?.Name
            : null;
        // Ascending unless Descending is requested explicitly.
        var descending = options?.SortOrder == SortOrder.Descending;
        var ordered = sortName is null
            ? descending ? query.OrderByDescending(f => f.Path) : query.OrderBy(f => f.Path)
            : descending
                ? query.OrderByDescending(f => EF.Property<object>(f, sortName))
                : query.OrderBy(f => EF.Property<object>(f, sortName));
        // Id breaks ties, so rows with equal sort keys keep the same order from one page request
        // to the next.
        query = ordered.ThenBy(f => f.Id);

        // The count is taken after the search filter but before Skip/Take, so it covers every
        // page.
        var total = await query.CountAsync(cancellationToken);
        if (options is null)
        {
            // Null options return every matching row, and HasMore is false.
            return (await query.ToListAsync(cancellationToken), total, false);
        }

        // For example, EffectivePage 2 with EffectivePageSize 25 skips 50 rows and takes 25; with
        // 80 matches, 50 + 25 < 80, so HasMore is true.
        var skip = options.EffectivePage * options.EffectivePageSize;
        var files = await query.Skip(skip).Take(options.EffectivePageSize).ToListAsync(cancellationToken);
        return (files, total, skip + files.Count < total);
    }

    private static PaginatedResult<T> Result<T>(List<T> items, int total, bool hasMore) =>
        new() { Items = items, TotalCount = total, HasMoreItems = hasMore };
}
