using System.Collections.Concurrent;
using System.IO.Pipelines;
using Microsoft.Extensions.Logging;
using mddso.common.grpc;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// Keyed by transmission id. Duplicate registration for an in-flight id is intentionally
/// a hard failure rather than an "overwrite" – we don't want to silently drop producer
/// state, and recovery owns reconciling stale records that outlived the API process.
///
/// If the gRPC client never connects, the grab-timeout fires and completes the
/// producer's reader with a TimeoutException. A racing producer / timeout is
/// resolved by a single ConcurrentDictionary.TryRemove – the loser observes
/// "entry already removed" and leaves the stream untouched.
/// </summary>
public sealed class IncomingFileStreamRegistry : IIncomingFileStreamRegistry
{
    /// <summary>
    /// A gRPC consumer has one minute after registration to grab the stream before its reader is
    /// failed.
    /// </summary>
    private static readonly TimeSpan GrabTimeoutDuration = TimeSpan.FromMinutes(1);
    
    private ILogger<IncomingFileStreamRegistry> _logger;
    private readonly ConcurrentDictionary<string, IncomingFileStreamEntry> entries;

    public IncomingFileStreamRegistry(ILogger<IncomingFileStreamRegistry> logger)
    {
        _logger = logger;
        entries = new ConcurrentDictionary<string, IncomingFileStreamEntry>();
    }

    public IncomingFileStreamHandle Register(
        string transmissionId,
        PipeReader pipeReader,
        FileInfo fileInfo)
    {
        CancellationTokenSource grabTimeout = new();

        IncomingFileStreamEntry entry = new(pipeReader, fileInfo, grabTimeout);

        if (!entries.TryAdd(transmissionId, entry))
        {
            // On a duplicate id, only the new timeout source is disposed; the existing entry and
            // its stream stay untouched.
            grabTimeout.Dispose();
            throw new InvalidOperationException(
                $"A file stream for transmission '{transmissionId}' is already registered.");
        }

        // The callback is registered before the timer starts, so even an immediate expiry is
        // handled.
        grabTimeout.Token.Register(() =>
        {
            // If Grab already removed the entry, the timeout does nothing and leaves the stream
            // alone.
            if (!entries.TryRemove(transmissionId, out IncomingFileStreamEntry? stale))
            {
                return;
            }

            _logger.LogWarning(
                "Grab timeout expired for transmission '{TransmissionId}'. No gRPC consumer connected in time.",
                transmissionId);

            stale.Reader.Complete(new TimeoutException(
                $"No gRPC consumer grabbed the file stream for transmission '{transmissionId}' within the allowed time."));
        });

        grabTimeout.CancelAfter(GrabTimeoutDuration);

        _logger.LogDebug(
            "Registered incoming file stream for transmission '{TransmissionId}'.",
            transmissionId);

        return new IncomingFileStreamHandle(entry);
    }

    public IncomingFileStreamEntry Grab(string transmissionId)
    {
        if (!entries.TryRemove(transmissionId, out IncomingFileStreamEntry? entry))
        {
            throw new InvalidOperationException(
                $"No incoming file stream found for transmission '{transmissionId}'.");
        }

        // Marked before the timeout is disposed, so the handle's disposal sees the grab.
        entry.MarkGrabbed();
        // Removing the entry makes any later timeout callback a no-op; disposing the source also
        // stops the timer.
        entry.GrabTimeout.Dispose();

        _logger.LogDebug(
            "Grabbed incoming file stream for transmission '{TransmissionId}'.",
            transmissionId);

        return entry;
    }
}
