/*
 * Serves a gRPC file download by taking, from the registry, the pipe registered under the
 * request's transmission id and exposing it as a stream with its file info. A registration on the
 * gRPC token completes the pipe reader with OperationCanceledException when the call is canceled,
 * and the result's cleanup callback disposes that registration.
 */
using System.IO.Pipelines;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using mddso.common.grpc;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Jalridex.Mddso.Api.Helpers.Services;

public class BundleFileTransferStrategy : IFileTransferStrategy
{
    private readonly IIncomingFileStreamRegistry _registry;

    public BundleFileTransferStrategy(IIncomingFileStreamRegistry registry)
    {
        _registry = registry;
    }

    /// <summary>
    ///  4 bytes  chunk index (uint32)
    ///  8 bytes  chunk offset (uint64)
    /// 32 bytes  SHA-256 of chunk data
    /// </summary>
    public int ExtraBufferSize => ChunkHeader.HeaderSize;

    public Task<FileTransferResult> GetFileTransfer(
        FileDownloadRequest request, int chunkSize, CancellationToken cancellationToken)
    {
        // Grab removes the entry, or throws when none is registered, so a second request for the
        // same transmission id fails.
        IncomingFileStreamEntry entry = _registry.Grab(request.TransmissionId);
        PipeReader reader = entry.Reader;
        FileInfo fileInfo = entry.FileInfo;
        CancellationTokenRegistration grpcCancellationRegistration = cancellationToken.Register(
            () => reader.Complete(new OperationCanceledException()));
        // Passing false to AsStream means disposing the stream also completes the pipe reader.
        return Task.FromResult(new FileTransferResult(fileInfo, reader.AsStream(false),
            () =>
            {
                grpcCancellationRegistration.Dispose();
                return Task.CompletedTask;
            }));
    }
}
