/*
 * Persists monitored files and their run records through Entity Framework Core, opening a fresh
 * context from the factory for each call and disposing it when the call returns. Reads use
 * AsNoTracking, so callers get detached entities; they change them and pass them back to Update,
 * which attaches and writes them. Delete and SetRunNewCveIds run as single set-based statements
 * against the database without loading rows first.
 */
using Microsoft.EntityFrameworkCore;

namespace Jalridex.Mddso.Api.MonitoredFiles;

public class MonitoredFileRepository(IDbContextFactory<MonitoredFilesDbContext> contextFactory) : IMonitoredFileRepository
{
    /// <summary>
    /// Returns the same instance it was given once SaveChanges has written it.
    /// </summary>
    public async Task<MonitoredFile> Add(MonitoredFile monitoredFile, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.MonitoredFiles.Add(monitoredFile);
        await context.SaveChangesAsync(cancellationToken);
        return monitoredFile;
    }

    public async Task<MonitoredFile?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.MonitoredFiles.AsNoTracking().FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
    }

    public async Task<bool> ExistsBySha256(string sha256, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Runs an EXISTS-style query on the stored hash and returns false when no row matches,
        // including on an empty table.
        return await context.MonitoredFiles.AsNoTracking().AnyAsync(f => f.Sha256 == sha256, cancellationToken);
    }

    public async Task<IReadOnlyList<MonitoredFile>> ListByGroup(string groupId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Sorted by original file name so a group's members come back in a stable order.
        return await context.MonitoredFiles.AsNoTracking()
            .Where(f => f.GroupId == groupId)
            .OrderBy(f => f.OriginalFileName)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<MonitoredFile>> ListEnabled(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The NextRunAt ordering does not decide what runs; the sweep groups these rows and
        // filters due groups itself.
        return await context.MonitoredFiles.AsNoTracking()
            .Where(f => f.Enabled)
            .OrderBy(f => f.NextRunAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<MonitoredFile>> ListAll(string tenantId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.MonitoredFiles.AsNoTracking()
            .Where(f => f.TenantId == tenantId)
            .OrderByDescending(f => f.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task Update(MonitoredFile monitoredFile, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The timestamp is set on the caller's object before attaching, so the written row and the
        // caller's copy carry the same value.
        monitoredFile.LastUpdated = DateTime.UtcNow;
        // Update marks every property modified, so all columns are overwritten with the detached
        // copy's values, including any another writer changed after it was read.
        context.MonitoredFiles.Update(monitoredFile);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task Delete(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Issues one DELETE without the change tracker; an unknown id deletes zero rows and raises
        // no error. Run rows for the file are not touched here.
        await context.MonitoredFiles.Where(f => f.Id == id).ExecuteDeleteAsync(cancellationToken);
    }

    public async Task AddRun(MonitoredFileRun run, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.MonitoredFileRuns.Add(run);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task SetRunNewCveIds(string runId, string? newCveIdsJson, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Sets only NewCveIds in one UPDATE statement; passing null clears it, and an unknown run
        // id changes nothing.
        await context.MonitoredFileRuns.Where(r => r.Id == runId)
            .ExecuteUpdateAsync(s => s.SetProperty(r => r.NewCveIds, newCveIdsJson), cancellationToken);
    }

    public async Task<IReadOnlyList<MonitoredFileRun>> GetLatestRuns(string monitoredFileId, int take, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Newest runs first, capped at take rows; a take of 0 yields an empty list.
        return await context.MonitoredFileRuns.AsNoTracking()
            .Where(r => r.MonitoredFileId == monitoredFileId)
            .OrderByDescending(r => r.RunAt)
            .Take(take)
            .ToListAsync(cancellationToken);
    }
}
