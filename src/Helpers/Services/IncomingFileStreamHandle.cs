namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// Releases registry resources for an HTTP-writer registration when the HTTP
/// transfer scope exits. When the entry has already been grabbed by gRPC,
/// its grab timeout is disposed; otherwise disposal is a no-op.
/// </summary>
public sealed class IncomingFileStreamHandle : IAsyncDisposable
{
    private readonly IncomingFileStreamEntry _entry;
    private int disposed;

    public IncomingFileStreamHandle(IncomingFileStreamEntry entry)
    {
        _entry = entry;
    }

    public ValueTask DisposeAsync()
    {
        // Repeated disposal is a no-op, so the grab timeout is disposed at most once here.
        if (Interlocked.Exchange(ref disposed, 1) != 0)
        {
            return ValueTask.CompletedTask;
        }

        bool wasGrabbed = _entry.IsGrabbed;
        // An ungrabbed entry keeps its timeout, so the timeout can still remove it and fail the
        // reader.
        if (wasGrabbed)
        {
            _entry.GrabTimeout.Dispose();
        }

        return ValueTask.CompletedTask;
    }
}
