/*
 * Relays a downloaded file to a remote endpoint by running two tasks joined by a small bounded
 * channel. A reader task copies each incoming chunk into its own array and queues it with its
 * index and byte offset. A sender task hands the channel reader, wrapped in a stream content
 * object, to the cross-domain client. A linked cancellation source ties the two together, so the
 * first one to fault or be canceled stops the other, and the caller then sees both finish. The
 * storage record is looked up before sending to supply the service name, and chunk progress goes
 * to the transfer tracker.
 */
using Grpc.Core;
using Microsoft.Extensions.Logging;
using Mddso.Common.Classes;
using Mddso.Common.Grpc.Client;
using Mddso.Common.Services.Classes;
using mddso.common.grpc;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Models.Scans;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Jalridex.Mddso.Api.Helpers;

public class MdsscFileTransferService : IMdsscFileTransferService
{
    private readonly ICrossDomainClient _crossDomainClient;
    private readonly IStorageClient _storageClient;
    private readonly ICrossDomainTransferTracker _transferTracker;
    private readonly ILogger<MdsscFileTransferService> _logger;

    /// <summary>
    /// Limit how many chunks we queue up waiting to be sent, and this will
    /// prevent the reader from buffering up the entire file in memory,
    /// and thus we'll have steady memory usage.
    /// </summary>
    private const int ChannelCapacity = 2;

    public MdsscFileTransferService(
        ICrossDomainClient crossDomainClient,
        IStorageClient storageClient,
        ICrossDomainTransferTracker transferTracker,
        ILogger<MdsscFileTransferService> logger)
    {
        _crossDomainClient = crossDomainClient;
        _storageClient = storageClient;
        _transferTracker = transferTracker;
        _logger = logger;
    }

    public async Task TransferAsync(
        string highsideUrl,
        string highsideToken,
        string transmissionId,
        InternalFileDownloadStream fileDownloadStream,
        CancellationToken cancellationToken = default)
    {
        FileInfo fileInfo = fileDownloadStream.FileInfo;
        _logger.LogDebug(
            "Starting transfer {TransmissionId}: file={FileName}, chunks={TotalChunks}, chunkSize={ChunkSize}B.",
            transmissionId, fileInfo.FileName, fileInfo.ChunkCount, fileInfo.ChunkSize);

        await StreamFileChunks(highsideUrl, highsideToken, transmissionId, fileDownloadStream, cancellationToken);

        _logger.LogDebug("Transfer {TransmissionId} completed.", transmissionId);
    }

    private async Task StreamFileChunks(
        string highsideUrl,
        string highsideToken,
        string transmissionId,
        InternalFileDownloadStream fileDownloadStream,
        CancellationToken cancellationToken)
    {
        // Linked token allows gRPC to cancel reading if the HTTP upload fails,
        // and vice versa - if the file stream fails, the HTTP upload is cancelled too.
        using CancellationTokenSource transferCancellation =
            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // With capacity 2 and Wait mode, the reader blocks in WriteAsync whenever two chunks are
        // already queued, so it can only run ahead of the sender by that much; the single reader
        // and writer flags match the one producer task and the one consumer.
        Channel<ChunkData> chunkQueue = Channel.CreateBounded<ChunkData>(
            new BoundedChannelOptions(ChannelCapacity)
            {
                FullMode = BoundedChannelFullMode.Wait,
                SingleReader = true,
                SingleWriter = true
            });

        // Reading starts before the storage lookup, so chunks begin queuing at once; the bounded
        // channel makes the reader pause after two chunks until the sender starts draining.
        Task readTask = StartReadingChunks(transmissionId, fileDownloadStream, chunkQueue.Writer, transferCancellation.Token);
        Task sendTask;

        try
        {
            FileInfo fileInfo = fileDownloadStream.FileInfo;

            GrpcStreamContent content = new GrpcStreamContent(chunkQueue.Reader, transferCancellation.Token);

            // A null storage record becomes an InvalidOperationException, which is handled by the
            // catch below like any failure from StreamFile.
            NewStorage serviceInfo = await _storageClient
                        .GetStorageInfo(fileInfo.RepositoryBundleAdditionalInfo.ServiceId, cancellationToken)
                    ?? throw new InvalidOperationException(
                        $"Storage {fileInfo.RepositoryBundleAdditionalInfo.ServiceId} no longer exists for cross-domain transfer.");

            sendTask = _crossDomainClient.StreamFile(new StreamFileRequest
            {
                ApiKey = highsideToken,
                BaseAddress = highsideUrl,
                TransmissionId = transmissionId,
                FileName = fileInfo.FileName,
                FileSizeBytes = fileInfo.FileSize,
                TotalChunks = fileInfo.ChunkCount,
                ChunkSizeBytes = fileInfo.ChunkSize,
                FileContent = content,
                AdditionalInfo = new SourcecodeBundleAdditionalInfo
                {
                    ServiceName = serviceInfo.Name,
                    Reference = fileInfo.RepositoryBundleAdditionalInfo.Reference,
                    RepositoryName = fileInfo.RepositoryBundleAdditionalInfo.RepositoryName,
                    Organization = fileInfo.RepositoryBundleAdditionalInfo.Organization
                }
            }, transferCancellation.Token);
        }
        catch
        {
            // If setup fails, the reader is canceled and awaited before rethrowing. The empty
            // continuation absorbs the reader's own cancellation fault, so the setup exception is
            // the one that propagates.
            await transferCancellation.CancelAsync();
            await readTask.ContinueWith(static _ => { }, TaskContinuationOptions.None);
            throw;
        }

        // Cancel only when the first finished task failed or was canceled; if the reader ends
        // normally, the sender must keep draining the remaining queued chunks.
        Task completedTask = await Task.WhenAny(readTask, sendTask);

        if (completedTask.IsFaulted || completedTask.IsCanceled)
        {
            await transferCancellation.CancelAsync();
        }

        // WhenAll waits for both tasks, so neither is left running, and it rethrows a fault from
        // either one.
        await Task.WhenAll(readTask, sendTask);
    }

    /// <summary>
    /// Produces ChunkData entries with a zero-based index and a running offset, e.g. chunks of
    /// 1000, 1000 and 500 bytes get offsets 0, 1000 and 2000. The index is cast from long to int.
    /// </summary>
    private async Task StartReadingChunks(
        string transmissionId,
        InternalFileDownloadStream fileDownloadStream,
        ChannelWriter<ChunkData> writer,
        CancellationToken cancellationToken)
    {
        Exception? exception = null;
        long chunkIndex = 0;
        long chunkOffset = 0;
        HeartbeatThrottle throttle = new();

        try
        {
            await foreach (DownloadChunk chunk in fileDownloadStream.Chunks.WithCancellation(cancellationToken))
            {
                int chunkSize = chunk.ByteBuffer.Length;
                byte[] data = new byte[chunkSize];
                chunk.ByteBuffer.CopyTo(data, 0);
                await writer.WriteAsync(new ChunkData
                {
                    Index = (int)chunkIndex,
                    Offset = chunkOffset,
                    Data = data
                }, cancellationToken);

                chunkIndex++;
                chunkOffset += chunkSize;

                // Progress updates inside the loop are rate-limited by the throttle, and the count
                // passed is the number of chunks written so far.
                if (throttle.ShouldUpdate())
                {
                    await _transferTracker.UpdateChunksDone(transmissionId, chunkIndex);
                }
            }

            // The final update reports the exact total, but only when the loop ends normally; the
            // catch paths skip it.
            await _transferTracker.UpdateChunksDone(transmissionId, chunkIndex);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.Cancelled)
        {
            _logger.LogWarning("Chunk reading cancelled: {Message}", ex.Message);
            exception = ex;
        }
        catch (OperationCanceledException ex)
        {
            _logger.LogWarning("Chunk reading cancelled via cancellation token.");
            exception = ex;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while reading chunks for transfer.");
            exception = ex;
        }
        finally
        {
            // Completing with null marks a normal end of data. Any caught exception is passed on
            // instead, so the sender's reads fail rather than wait forever on a channel that gets
            // no more chunks.
            writer.Complete(exception);
        }
    }
}
