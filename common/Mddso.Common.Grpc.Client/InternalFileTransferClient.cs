/*
 * Opens a server-streaming download on a sibling service and turns it into a started download
 * whose chunks the caller reads. The first message must be the FileInfo; any other first message,
 * or an empty stream, is reported as a failure, and the call is disposed. On success, ownership of
 * the open call passes to the chunk enumerator, which disposes it when reading ends.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Grpc.Core;
using Grpc.Net.Client;
using mddso.common.grpc;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Grpc.Client;

/// <summary>
/// IInternalFileTransferClient over Grpc.Net.Client; one channel is kept per address.
/// </summary>
public sealed class InternalFileTransferClient(ILogger<InternalFileTransferClient> logger) : IInternalFileTransferClient, IDisposable
{
    private readonly ConcurrentDictionary<string, GrpcChannel> channels = new();

    public async Task<StartDownloadResult> StartDownload(string serviceAddress, FileDownloadRequest request, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(serviceAddress))
        {
            return StartDownloadResult.Failure("No service address was given.");
        }

        var address = serviceAddress.Contains("://", StringComparison.Ordinal) ? serviceAddress : $"http://{serviceAddress}";
        // A null MaxReceiveMessageSize removes gRPC's default 4 MB receive limit, so chunks larger
        // than that can still arrive.
        var channel = this.channels.GetOrAdd(address, a => GrpcChannel.ForAddress(a, new GrpcChannelOptions { MaxReceiveMessageSize = null }));
        var client = new InternalFileTransfer.InternalFileTransferClient(channel);

        AsyncServerStreamingCall<FileDownloadResponse>? call = null;
        try
        {
            call = client.StartDownload(request, cancellationToken: cancellationToken);
            if (!await call.ResponseStream.MoveNext(cancellationToken))
            {
                call.Dispose();
                return StartDownloadResult.Failure($"{address} closed the download without sending file information.");
            }

            var first = call.ResponseStream.Current;
            if (first.PayloadCase != FileDownloadResponse.PayloadOneofCase.FileInfo)
            {
                call.Dispose();
                return StartDownloadResult.Failure($"{address} sent {first.PayloadCase} before the file information.");
            }

            // CancellationToken.None lets the token passed to WithCancellation by the chunk reader
            // govern the reading, instead of the token that only covered the start.
            return StartDownloadResult.Success(new InternalFileDownloadStream(first.FileInfo, ReadChunks(call, CancellationToken.None)));
        }
        catch (RpcException ex)
        {
            // The call is still null when client.StartDownload itself threw.
            call?.Dispose();
            logger.LogError(ex, "Download from {Address} failed to start", address);
            return StartDownloadResult.Failure($"{ex.StatusCode}: {ex.Status.Detail}");
        }
    }

    private static async IAsyncEnumerable<DownloadChunk> ReadChunks(
        AsyncServerStreamingCall<FileDownloadResponse> call,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Disposing the call here ends the stream even when the reader stops early.
        using (call)
        {
            while (await call.ResponseStream.MoveNext(cancellationToken))
            {
                var message = call.ResponseStream.Current;
                // Messages other than chunks are skipped.
                if (message.PayloadCase == FileDownloadResponse.PayloadOneofCase.Chunk)
                {
                    yield return message.Chunk;
                }
            }
        }
    }

    public void Dispose()
    {
        foreach (var channel in this.channels.Values)
        {
            channel.Dispose();
        }
    }
}
