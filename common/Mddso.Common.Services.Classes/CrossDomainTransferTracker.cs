/*
 * Records cross-domain transfers in two tables: a log row per transmission, updated in place by
 * LogOngoing, LogSuccess and LogFailure, and a live status row that InitializeStatus creates or
 * overwrites and UpdateChunksDone advances. Each write opens its own context and runs through
 * BestEffort, so database errors are logged and swallowed while cancellation still propagates.
 * Logging a step also mirrors step and status into the status row, or deletes that row on failure.
 * GetStatus is the one read and is not wrapped, so its errors reach the caller.
 */
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Classes;

/// <inheritdoc cref="ICrossDomainTransferTracker" />
/// <remarks>
/// The log entry of a transmission is created by its first step and then updated in place (step,
/// status, time, error), so the log lists one line per transfer. Live progress lives in
/// <c>cross_domain_transfer_statuses</c>, shared by every replica; it ends on failure and is
/// purged after <see cref="StatusRetention"/> without change.
/// </remarks>
public class CrossDomainTransferTracker(
    IDbContextFactory<CommonDbContext> contextFactory,
    IEventBusTenantProvider tenantProvider,
    ILogger<CrossDomainTransferTracker> logger) : ICrossDomainTransferTracker
{
    /// <summary>
    /// How long a status without change is kept.
    /// </summary>
    public static readonly TimeSpan StatusRetention = TimeSpan.FromDays(7);

    public async Task InitializeStatus(string transmissionId, CrossDomainTransferStatus status, CancellationToken cancellationToken = default)
    {
        // Checked outside BestEffort so a null status throws to the caller instead of being
        // logged.
        ArgumentNullException.ThrowIfNull(status);
        await BestEffort(nameof(InitializeStatus), transmissionId, async () =>
        {
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            // Re-initializing the same transmission overwrites its row instead of adding a second.
            var stored = await context.CrossDomainTransferStatuses.FirstOrDefaultAsync(s => s.TransmissionId == transmissionId, cancellationToken);
            if (stored == null)
            {
                stored = new CrossDomainTransferStatus { TransmissionId = transmissionId };
                context.CrossDomainTransferStatuses.Add(stored);
            }

            stored.Step = status.Step;
            stored.StepStatus = status.StepStatus;
            stored.Size = status.Size;
            stored.ChunkSize = status.ChunkSize;
            stored.ChunksTotal = status.ChunksTotal;
            stored.ChunksDone = status.ChunksDone;
            stored.CloneBytesDone = status.CloneBytesDone;
            stored.CloneBytesTotal = status.CloneBytesTotal;
            stored.Error = status.Error;
            stored.UpdatedAt = DateTime.UtcNow;
            await context.SaveChangesAsync(cancellationToken);

            // The purge runs after every initialization and covers all rows, whatever their
            // transmission: with the 7-day retention, any row last updated more than a week before
            // now is deleted.
            var staleBefore = DateTime.UtcNow - StatusRetention;
            await context.CrossDomainTransferStatuses.Where(s => s.UpdatedAt < staleBefore).ExecuteDeleteAsync(cancellationToken);
        });
    }

    /// <summary>
    /// Example: chunksDone 40 of ChunksTotal 100 writes 40 and refreshes UpdatedAt, which also
    /// keeps the row out of the 7-day purge.
    /// </summary>
    public Task UpdateChunksDone(string transmissionId, long chunksDone, CancellationToken cancellationToken = default) =>
        BestEffort(nameof(UpdateChunksDone), transmissionId, async () =>
        {
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            var now = DateTime.UtcNow;
            // Runs as one statement without loading; if no status row exists (never initialized,
            // or deleted after a failure), nothing changes and no error is raised.
            await context.CrossDomainTransferStatuses
                .Where(s => s.TransmissionId == transmissionId)
                .ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.ChunksDone, chunksDone)
                    .SetProperty(e => e.UpdatedAt, now), cancellationToken);
        });

    public Task LogOngoing(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default) =>
        Log(context, step, CrossDomainLogStatus.Ongoing, null, cancellationToken);

    public Task LogSuccess(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default) =>
        Log(context, step, CrossDomainLogStatus.Success, null, cancellationToken);

    public Task LogFailure(CrossDomainLogContext context, CrossDomainLogStep step, string errorMessage, Exception? exception = null,
        CancellationToken cancellationToken = default)
    {
        // errorMessage is stored on the log entry; the exception, when given, only goes to the
        // application log as a warning.
        if (exception != null)
        {
            logger.LogWarning(exception, "Cross-domain transmission {TransmissionId} failed at step {Step}: {Error}",
                context.TransmissionId, step, errorMessage);
        }

        return Log(context, step, CrossDomainLogStatus.Failed, errorMessage, cancellationToken);
    }

    public async Task<CrossDomainTransferStatus?> GetStatus(string transmissionId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Untracked read outside BestEffort; null when no status exists, for example after a
        // failure deleted it.
        return await context.CrossDomainTransferStatuses.AsNoTracking()
            .FirstOrDefaultAsync(s => s.TransmissionId == transmissionId, cancellationToken);
    }

    private Task Log(CrossDomainLogContext logContext, CrossDomainLogStep step, CrossDomainLogStatus status, string? error,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(logContext);
        // The operation name becomes LogOngoing, LogSuccess or LogFailed from the status enum's
        // name.
        return BestEffort("Log" + status, logContext.TransmissionId, async () =>
        {
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            var now = DateTime.UtcNow;

            // Takes the newest entry of the transmission, so if more than one row exists only the
            // latest is updated.
            var entry = await context.Set<CrossDomainLog>()
                .Where(l => l.TransmissionId == logContext.TransmissionId)
                .OrderByDescending(l => l.Timestamp)
                .FirstOrDefaultAsync(cancellationToken);
            if (entry == null)
            {
                // Version 7 GUIDs begin with a timestamp, so ids sort roughly by creation time.
                entry = new CrossDomainLog
                {
                    Id = Guid.CreateVersion7().ToString(),
                    TransmissionId = logContext.TransmissionId,
                    TenantId = tenantProvider.TenantId
                };
                context.Set<CrossDomainLog>().Add(entry);
            }

            // Values the context does not know (null) keep what an earlier step recorded.
            entry.StorageId = logContext.StorageId ?? entry.StorageId;
            entry.StorageName = logContext.StorageName ?? entry.StorageName;
            entry.LowsideRepositoryName = logContext.RepositoryName ?? entry.LowsideRepositoryName;
            entry.Reference = logContext.Reference ?? entry.Reference;
            entry.Step = step;
            entry.Status = status;
            entry.Timestamp = now;
            // Overwritten on every step, so a success logged after a failure clears the stored
            // message.
            entry.ExceptionMessage = error;
            await context.SaveChangesAsync(cancellationToken);

            var progress = context.CrossDomainTransferStatuses.Where(s => s.TransmissionId == logContext.TransmissionId);
            if (status == CrossDomainLogStatus.Failed)
            {
                // The transfer is over: it is no longer reported as under way.
                await progress.ExecuteDeleteAsync(cancellationToken);
            }
            else
            {
                // Also clears the status row's Error; with no status row (never initialized)
                // nothing is updated.
                await progress.ExecuteUpdateAsync(s => s
                    .SetProperty(e => e.Step, step)
                    .SetProperty(e => e.StepStatus, status)
                    .SetProperty(e => e.Error, (string?)null)
                    .SetProperty(e => e.UpdatedAt, now), cancellationToken);
            }
        });
    }

    /// <summary>
    /// Runs a write; a failure other than cancellation is logged, not thrown, so recording never
    /// breaks the transfer itself.
    /// </summary>
    private async Task BestEffort(string operation, string transmissionId, Func<Task> write)
    {
        try
        {
            await write();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Logged with the operation and transmission id, and the caller's task completes
            // normally.
            logger.LogError(exception, "Cross-domain tracker could not record {Operation} for transmission {TransmissionId}",
                operation, transmissionId);
        }
    }
}
