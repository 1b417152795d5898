using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Records cross-domain transfers: one entry per transmission in <c>cross_domain_logs</c> that
/// follows the current step and its outcome, and the live progress (chunks, clone bytes) of
/// transmissions still under way. Writes are best effort: a failure to record is logged and never
/// thrown to the transfer.
/// </summary>
public interface ICrossDomainTransferTracker
{
    /// <summary>
    /// Starts (or restarts) the live progress of a transmission with the given values.
    /// </summary>
    Task InitializeStatus(string transmissionId, CrossDomainTransferStatus status, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets how many chunks have been streamed; ignored when the transmission has no status.
    /// </summary>
    Task UpdateChunksDone(string transmissionId, long chunksDone, CancellationToken cancellationToken = default);

    /// <summary>
    /// The step has started.
    /// </summary>
    Task LogOngoing(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default);

    /// <summary>
    /// The step has finished well.
    /// </summary>
    Task LogSuccess(CrossDomainLogContext context, CrossDomainLogStep step, CancellationToken cancellationToken = default);

    /// <summary>
    /// The step failed with <paramref name="errorMessage"/> (shown to users); the transmission's
    /// live progress ends.
    /// </summary>
    Task LogFailure(CrossDomainLogContext context, CrossDomainLogStep step, string errorMessage, Exception? exception = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Live progress of a transmission, or null when it is not (or no longer) tracked.
    /// </summary>
    Task<CrossDomainTransferStatus?> GetStatus(string transmissionId, CancellationToken cancellationToken = default);
}
