// Stand-in for the lowside storage services' side of a cross-domain transfer: a gRPC InternalFileTransfer
// listener (BUNDLE_SERVICE_GRPC_URL, default http://127.0.0.1:5185) that packs a repository reference of a
// connection's local source (Storages/LocalSource) into a zip bundle and streams it; the address answer to
// GetServiceAddressRpcEvent for the local protocols; and a sync sweep that asks the gateway
// (StartCrossDomainTransferEvent) to send the default branch of every git repository of a lowside-configured
// storage whose content changed since its last transfer. Not the real services.
using System.IO.Compression;
using System.Security.Cryptography;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Storages;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Events;
using Mddso.Common.Events.CrossDomain;
using Mddso.Common.Grpc.Server;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using mddso.common.grpc;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Jalridex.StandIn.Services.CrossDomain;

/// <summary>
/// The gRPC listener the gateway's LowsideFileDownloadService downloads bundles from.
/// </summary>
internal sealed class LowsideBundleStandIn(IDbContextFactory<CommonDbContext> contextFactory, ILogger<LowsideBundleStandIn> logger)
    : LocalListenerStandIn(UrlVariable, DefaultUrl, logger)
{
    public const string UrlVariable = "BUNDLE_SERVICE_GRPC_URL";
    public const string DefaultUrl = "http://127.0.0.1:5185";

    protected override HttpProtocols Protocols => HttpProtocols.Http2;

    protected override void AddServices(IServiceCollection services)
    {
        services.AddGrpc();
        services.AddSingleton<IFileTransferStrategy>(new RepositoryBundleStrategy(contextFactory));
    }

    protected override void Map(WebApplication listener) => listener.MapGrpcService<InternalFileTransferService>();
}

/// <summary>
/// Packs the requested repository reference of a storage's local source into a zip and serves it in chunks.
/// </summary>
internal sealed class RepositoryBundleStrategy(IDbContextFactory<CommonDbContext> contextFactory) : IFileTransferStrategy
{
    private const int ChunkSize = 64 * 1024;

    public int ExtraBufferSize => 0;

    public async Task<FileTransferResult> GetFileTransfer(FileDownloadRequest request, int chunkSize, CancellationToken cancellationToken)
    {
        var bundle = request.RepositoryBundleDownloadRequest
            ?? throw new InvalidOperationException("Only repository bundles are served.");
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var storage = await db.Storages.AsNoTracking().FirstOrDefaultAsync(s => s.Id == bundle.ServiceId, cancellationToken)
            ?? throw new KeyNotFoundException($"Storage '{bundle.ServiceId}' is not known.");
        var address = LocalSource.AddressOf(storage.Source);
        var repository = LocalSource.Exists(address) ? LocalSource.FindRepository(address!, bundle.RepositoryId) : null;
        if (repository == null)
        {
            throw new KeyNotFoundException($"Repository '{bundle.RepositoryId}' is not in storage '{storage.Name}'.");
        }

        var reference = string.IsNullOrEmpty(bundle.Reference) ? null : bundle.Reference;
        var path = Path.Combine(Path.GetTempPath(), $"bundle-{bundle.TransmissionId}.zip");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            foreach (var file in LocalSource.Files(repository, reference))
            {
                await using var entry = zip.CreateEntry(file).Open();
                await entry.WriteAsync(LocalSource.ReadFile(repository, reference, file), cancellationToken);
            }
        }

        var size = new System.IO.FileInfo(path).Length;
        var fileInfo = new FileInfo
        {
            FileName = $"{repository.Name}{(reference == null ? string.Empty : "@" + reference)}.zip",
            FileSize = size,
            ChunkSize = ChunkSize,
            ChunkCount = (size + ChunkSize - 1) / ChunkSize,
            RepositoryBundleAdditionalInfo = new RepositoryBundleAdditionalInfo
            {
                ServiceId = storage.Id, RepositoryName = repository.Name, Reference = bundle.Reference, Organization = bundle.Organization
            }
        };
        return new FileTransferResult(fileInfo, File.OpenRead(path), () =>
        {
            File.Delete(path);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// What a repository reference holds now: a hash over its file names and contents.
    /// </summary>
    public static string Fingerprint(LocalSource.Repository repository, string? reference)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        foreach (var file in LocalSource.Files(repository, reference))
        {
            hash.AppendData(System.Text.Encoding.UTF8.GetBytes(file + "\n"));
            hash.AppendData(LocalSource.ReadFile(repository, reference, file));
        }

        return Convert.ToHexString(hash.GetHashAndReset());
    }
}

/// <summary>
/// The bus side: the bundle service's address, and the sync sweep of lowside-configured storages
/// (every CROSS_DOMAIN_SYNC_SECONDS, default 15).
/// </summary>
internal sealed class LowsideSyncStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<LowsideSyncStandIn> logger) : BackgroundService
{
    /// <summary>The last transferred content of each storage/repository/reference.</summary>
    private readonly Dictionary<string, string> sent = new();

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), stoppingToken);
        var address = Environment.GetEnvironmentVariable(LowsideBundleStandIn.UrlVariable) is { Length: > 0 } url
            ? url
            : LowsideBundleStandIn.DefaultUrl;
        foreach (var protocol in StoragesStandIn.LocalProtocols)
        {
            var queue = $"discover_service_address_{protocol}";
            await bus.SubscribeRpc<GetServiceAddressRpcEvent, GetServiceAddressRpcResponse>(
                InternalServiceEvents.GetDirectEventBusOptions(queue, "internal_services", queue),
                (_, _) => Task.FromResult(new GetServiceAddressRpcResponse { Result = RpcResponse.ResultType.Success, ServiceAddress = address }),
                stoppingToken);
        }

        var period = int.TryParse(Environment.GetEnvironmentVariable("CROSS_DOMAIN_SYNC_SECONDS"), out var seconds) && seconds > 0 ? seconds : 15;
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(period));
        do
        {
            try
            {
                await Sweep(bus, stoppingToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                logger.LogError(e, "Cross-domain sync sweep failed.");
            }
        }
        while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    private async Task Sweep(IEventBus bus, CancellationToken cancellationToken)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (await db.GlobalLowsideConfigurations.AsNoTracking().AllAsync(g => !g.Enabled, cancellationToken))
        {
            return;
        }

        var configured = await (from config in db.LowsideConfigurations.AsNoTracking()
                where config.Valid
                join storage in db.Storages.AsNoTracking() on config.StorageId equals storage.Id
                select storage).ToListAsync(cancellationToken);
        foreach (var storage in configured)
        {
            var address = LocalSource.AddressOf(storage.Source);
            if (!LocalSource.Exists(address))
            {
                continue;
            }

            foreach (var repository in LocalSource.Repositories(address!).Where(r => !r.Empty && r.DefaultReference != null))
            {
                var reference = repository.DefaultReference;
                var key = $"{storage.Id}/{repository.Id}/{reference}";
                var fingerprint = RepositoryBundleStrategy.Fingerprint(repository, reference);
                if (sent.GetValueOrDefault(key) == fingerprint)
                {
                    continue;
                }

                var transfer = new StartCrossDomainTransferEvent
                {
                    WorkflowId = string.Empty, StorageId = storage.Id, RepositoryId = repository.Id, RepositoryName = repository.Name,
                    Reference = reference ?? string.Empty, TransmissionId = Guid.CreateVersion7().ToString()
                };
                var answer = await bus.PublishRpc<StartCrossDomainTransferEvent, RpcResponse>(transfer,
                    CrossDomainEvents.GetOptions(CrossDomainEvents.StartCrossDomainTransfer), cancellationToken);
                logger.LogInformation("Cross-domain transfer {TransmissionId} of {Storage}/{Repository}: {Result} {Message}",
                    transfer.TransmissionId, storage.Name, repository.Name, answer.Result, answer.ResponseMessage);
                if (answer.Result == RpcResponse.ResultType.Success)
                {
                    sent[key] = fingerprint;
                }
            }
        }
    }
}
