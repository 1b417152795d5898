/*
 * Holds one registered stream's pipe reader, file info and grab-timeout source, plus a grabbed
 * flag that Interlocked makes visible across threads.
 */
using System.IO.Pipelines;
using mddso.common.grpc;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// A single registered incoming-file stream.
/// </summary>
public sealed class IncomingFileStreamEntry
{
    private int grabbed;

    public IncomingFileStreamEntry(PipeReader reader, FileInfo fileInfo, CancellationTokenSource grabTimeout)
    {
        Reader = reader;
        FileInfo = fileInfo;
        GrabTimeout = grabTimeout;
    }

    public PipeReader Reader { get; }
    public FileInfo FileInfo { get; }
    public CancellationTokenSource GrabTimeout { get; }

    /// <summary>
    /// CompareExchange with 0 and 0 is an atomic read that never changes the value; the flag only
    /// moves from 0 to 1 and is never reset.
    /// </summary>
    public bool IsGrabbed => Interlocked.CompareExchange(ref grabbed, 0, 0) != 0;

    public void MarkGrabbed() => Interlocked.Exchange(ref grabbed, 1);
}
