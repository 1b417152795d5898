/*
 * Serves one file per download call by streaming its FileInfo first and then its content in
 * fixed-size chunks. The strategy supplies the content stream and a cleanup step; both run in the
 * finally block once the transfer ends, fails or is cancelled.
 */
using Google.Protobuf;
using Grpc.Core;
using mddso.common.grpc;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Grpc.Server;

/// <summary>
/// Serves InternalFileTransfer.StartDownload: sends the FileInfo, then the content in chunks of
/// FileInfo.ChunkSize + ExtraBufferSize bytes (the last one may be shorter). Map it with
/// app.MapGrpcService&lt;InternalFileTransferService&gt;().
/// </summary>
public sealed class InternalFileTransferService(IFileTransferStrategy strategy, ILogger<InternalFileTransferService> logger)
    : InternalFileTransfer.InternalFileTransferBase
{
    /// <summary>
    /// Asked of the strategy and used again when the FileInfo gives no positive ChunkSize.
    /// </summary>
    private const int DefaultChunkSize = 1024 * 1024;

    public override async Task StartDownload(FileDownloadRequest request, IServerStreamWriter<FileDownloadResponse> responseStream, ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        FileTransferResult transfer;
        try
        {
            transfer = await strategy.GetFileTransfer(request, DefaultChunkSize, cancellationToken);
        }
        catch (Exception ex) when (ex is KeyNotFoundException or InvalidOperationException)
        {
            throw new RpcException(new Status(StatusCode.NotFound, ex.Message));
        }

        try
        {
            await responseStream.WriteAsync(new FileDownloadResponse { FileInfo = transfer.FileInfo }, cancellationToken);

            var chunkSize = transfer.FileInfo.ChunkSize > 0 ? transfer.FileInfo.ChunkSize : DefaultChunkSize;
            // For a 1 MiB chunk size with no extra, a 2.5 MiB file goes out as 1, 1 and 0.5 MiB,
            // so three chunks are sent.
            var buffer = new byte[chunkSize + strategy.ExtraBufferSize];
            long sent = 0;
            while (true)
            {
                var filled = 0;
                // Stream reads can return fewer bytes than asked, so each chunk is filled until
                // full or until the content ends.
                while (filled < buffer.Length)
                {
                    var read = await transfer.Content.ReadAsync(buffer.AsMemory(filled), cancellationToken);
                    if (read == 0) break;
                    filled += read;
                }

                // A file of exactly 2 MiB ends here after two full chunks, with no empty third
                // chunk sent.
                if (filled == 0) break;
                await responseStream.WriteAsync(new FileDownloadResponse
                {
                    Chunk = new DownloadChunk { ByteBuffer = ByteString.CopyFrom(buffer, 0, filled) }
                }, cancellationToken);
                sent++;
                // A partly filled buffer means the content ended, so no further read is needed.
                if (filled < buffer.Length) break;
            }

            logger.LogInformation("Sent {Chunks} chunks of {File}", sent, transfer.FileInfo.FileName);
        }
        finally
        {
            await transfer.Content.DisposeAsync();
            await transfer.Cleanup();
        }
    }
}
