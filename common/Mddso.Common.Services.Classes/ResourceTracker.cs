using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Classes;

/// <inheritdoc cref="IResourceTracker" />
/// <remarks>
/// Tracked paths are rows of <c>tracked_resources</c>. A scan counts as over when its row in the
/// scans table has ended (Completed, Failed, Aborted, or a stop time); a scan id that never shows
/// up there is treated as over after <see cref="UnknownScanGrace"/>. A path that cannot be deleted
/// stays tracked and is tried again on the next sweep.
/// </remarks>
public class ResourceTracker(
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<ResourceTracker> logger) : IResourceTracker
{
    /// <summary>
    /// How long leftovers of a scan id unknown to the scans table are kept.
    /// </summary>
    public static readonly TimeSpan UnknownScanGrace = TimeSpan.FromDays(1);

    private const int ScanBatchSize = 500;

    private static readonly ScanningState[] EndedStates = [ScanningState.Completed, ScanningState.Failed, ScanningState.Aborted];

    public void TrackFile(string scanId, string path) => Track(scanId, path, TrackedResourceKind.File);

    public void TrackFolder(string scanId, string path) => Track(scanId, path, TrackedResourceKind.Folder);

    public async Task Remove(string scanId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var resources = await context.TrackedResources.Where(r => r.ScanId == scanId).ToListAsync(cancellationToken);
        await DeleteResources(context, resources, cancellationToken);
    }

    public async Task<int> CleanupLeftovers(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var tracked = await context.TrackedResources.AsNoTracking()
            .GroupBy(r => r.ScanId)
            .Select(g => new { ScanId = g.Key, FirstTrackedAt = g.Min(r => r.TrackedAt) })
            .ToListAsync(cancellationToken);

        var unknownBefore = DateTime.UtcNow - UnknownScanGrace;
        var cleaned = 0;
        foreach (var batch in tracked.Chunk(ScanBatchSize))
        {
            var ids = batch.Select(t => t.ScanId).ToList();
            var scans = await context.Scans.AsNoTracking()
                .Where(s => ids.Contains(s.Id))
                .Select(s => new { s.Id, Ended = EndedStates.Contains(s.ScanningState) || s.StopTime != null })
                .ToDictionaryAsync(s => s.Id, s => s.Ended, cancellationToken);

            var over = batch
                .Where(t => scans.TryGetValue(t.ScanId, out var ended) ? ended : t.FirstTrackedAt < unknownBefore)
                .Select(t => t.ScanId)
                .ToList();
            if (over.Count == 0)
            {
                continue;
            }

            var resources = await context.TrackedResources.Where(r => over.Contains(r.ScanId)).ToListAsync(cancellationToken);
            foreach (var scanResources in resources.GroupBy(r => r.ScanId))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (await DeleteResources(context, scanResources.ToList(), cancellationToken))
                {
                    cleaned++;
                }
            }
        }

        return cleaned;
    }

    private void Track(string scanId, string path, TrackedResourceKind kind)
    {
        ArgumentException.ThrowIfNullOrEmpty(scanId);
        ArgumentException.ThrowIfNullOrEmpty(path);
        var fullPath = Path.GetFullPath(path);
        try
        {
            using var context = contextFactory.CreateDbContext();
            if (context.TrackedResources.Any(r => r.ScanId == scanId && r.Path == fullPath))
            {
                return;
            }

            context.TrackedResources.Add(new TrackedResource { ScanId = scanId, Path = fullPath, Kind = kind, TrackedAt = DateTime.UtcNow });
            context.SaveChanges();
        }
        catch (DbUpdateException exception) when (DbErrors.IsUniqueViolation(exception))
        {
            // Tracked at the same moment by another caller.
        }
        catch (Exception exception)
        {
            // Tracking must not fail the scan that was just started; the path is then left on disk.
            logger.LogError(exception, "Could not track {Kind} {Path} of scan {ScanId} for cleanup", kind, fullPath, scanId);
        }
    }

    /// <summary>
    /// Deletes the paths from disk and forgets those that are gone; true when all of them are.
    /// </summary>
    private async Task<bool> DeleteResources(CommonDbContext context, List<TrackedResource> resources, CancellationToken cancellationToken)
    {
        var gone = new List<TrackedResource>();
        foreach (var resource in resources)
        {
            try
            {
                if (resource.Kind == TrackedResourceKind.Folder)
                {
                    if (Directory.Exists(resource.Path))
                    {
                        Directory.Delete(resource.Path, recursive: true);
                    }
                }
                else if (File.Exists(resource.Path))
                {
                    File.Delete(resource.Path);
                }

                gone.Add(resource);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                logger.LogWarning(exception, "Could not delete {Kind} {Path} of scan {ScanId}; retrying on the next sweep",
                    resource.Kind, resource.Path, resource.ScanId);
            }
        }

        if (gone.Count > 0)
        {
            var ids = gone.Select(r => r.Id).ToList();
            await context.TrackedResources.Where(r => ids.Contains(r.Id)).ExecuteDeleteAsync(cancellationToken);
        }

        return gone.Count == resources.Count;
    }
}
