// Stand-in for the highside storage services' side of a cross-domain transfer: takes the gateway's
// CrossDomainBundleReceivedEvent (notify_service_<protocol>), pulls the bundle back from the gateway over
// gRPC (InternalFileTransfer), checks each chunk's SHA-256, and unpacks the bundle into the local source of
// the highside storage configured for the lowside storage (a folder named after the repository), where a
// person sees the files and the storage's scans find them. Not the real services.
using System.IO.Compression;
using System.Security.Cryptography;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Storages;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Events;
using Mddso.Common.Grpc.Client;
using mddso.common.grpc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.CrossDomain;

/// <summary>
/// Receives the bundles the highside gateway forwards.
/// </summary>
internal sealed class HighsideBundleStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    IInternalFileTransferClient transferClient,
    ILogger<HighsideBundleStandIn> logger) : IHostedService
{
    /// <summary>Each chunk the gateway forwards: int32 index, int64 offset, 32-byte SHA-256 of the data, the data.</summary>
    private const int HeaderSize = 4 + 8 + 32;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        foreach (var protocol in StoragesStandIn.LocalProtocols)
        {
            var queue = $"notify_service_{protocol}";
            await bus.Subscribe<CrossDomainBundleReceivedEvent>(
                InternalServiceEvents.GetDirectEventBusOptions(queue, "internal_services", queue), Receive, cancellationToken);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task Receive(CrossDomainBundleReceivedEvent notice, CancellationToken cancellationToken)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var source = await (from config in db.HighsideConfigurations.AsNoTracking()
                where config.LowsideStorageName == notice.LowsideStorageName
                join storage in db.Storages.AsNoTracking() on config.StorageId equals storage.Id
                select storage.Source).FirstOrDefaultAsync(cancellationToken);
        var address = LocalSource.AddressOf(source);

        // The gateway holds the stream until it is pulled, so the bundle is pulled even when it cannot be kept.
        var download = await transferClient.StartDownload(notice.ServiceAddress,
            new FileDownloadRequest { TransmissionId = notice.TransmissionId }, cancellationToken);
        if (!download.IsSuccess || download.DownloadStream is null)
        {
            logger.LogError("Bundle {TransmissionId} could not be pulled: {Error}", notice.TransmissionId, download.ErrorMessage);
            return;
        }

        var bundlePath = Path.Combine(Path.GetTempPath(), $"received-{notice.TransmissionId}.zip");
        try
        {
            await using (var bundle = File.Create(bundlePath))
            {
                await foreach (var chunk in download.DownloadStream.Chunks.WithCancellation(cancellationToken))
                {
                    await bundle.WriteAsync(ChunkData(chunk.ByteBuffer.Memory), cancellationToken);
                }
            }

            if (!LocalSource.Exists(address))
            {
                logger.LogError("Bundle {TransmissionId} from {Storage}: no highside storage folder to store it in.",
                    notice.TransmissionId, notice.LowsideStorageName);
                return;
            }

            var target = Path.Combine(address!, Path.GetFileName(notice.RepositoryName ?? download.DownloadStream.FileInfo.FileName));
            ZipFile.ExtractToDirectory(bundlePath, target, overwriteFiles: true);
            logger.LogInformation("Bundle {TransmissionId} ({Name}, {Size} bytes) from {Storage} stored in {Target}.",
                notice.TransmissionId, download.DownloadStream.FileInfo.FileName, new System.IO.FileInfo(bundlePath).Length,
                notice.LowsideStorageName, target);
        }
        catch (Exception e) when (e is InvalidDataException or IOException)
        {
            logger.LogError(e, "Bundle {TransmissionId} from {Storage} was refused.", notice.TransmissionId, notice.LowsideStorageName);
        }
        finally
        {
            File.Delete(bundlePath);
        }
    }

    /// <summary>
    /// The data of one forwarded chunk, once its SHA-256 matches.
    /// </summary>
    internal static ReadOnlyMemory<byte> ChunkData(ReadOnlyMemory<byte> chunk)
    {
        if (chunk.Length < HeaderSize)
        {
            throw new InvalidDataException($"A chunk of {chunk.Length} bytes has no header.");
        }

        var index = BitConverter.ToInt32(chunk.Span[..4]);
        var data = chunk[HeaderSize..];
        if (!SHA256.HashData(data.Span).AsSpan().SequenceEqual(chunk.Span.Slice(12, 32)))
        {
            throw new InvalidDataException($"Chunk {index} does not match its SHA-256.");
        }

        return data;
    }
}
