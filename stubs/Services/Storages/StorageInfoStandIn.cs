// Stand-in for the storage service's gRPC server (common/Protos/storage_info.proto, service StorageInfo): a
// listener on STORAGE_SERVICE_GRPC_URL answering GetStorage, GetStorages and GetStorageCredentials from the
// storages and accounts tables of the shared database. Not the real service.
using Grpc.Core;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Grpc.Storage;
using Mddso.Common.Services.Classes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Storages;

/// <summary>
/// The gRPC listener; shares the host's database context factory with its service.
/// </summary>
internal sealed class StorageInfoStandIn(IDbContextFactory<CommonDbContext> contextFactory, ILogger<StorageInfoStandIn> logger)
    : LocalListenerStandIn(StorageClient.AddressVariable, StorageClient.DefaultAddress, logger)
{
    protected override HttpProtocols Protocols => HttpProtocols.Http2;

    protected override void AddServices(IServiceCollection services)
    {
        services.AddGrpc();
        services.AddSingleton(contextFactory);
    }

    protected override void Map(WebApplication listener) => listener.MapGrpcService<StorageInfoService>();
}

/// <summary>
/// Reads storages, and the credentials of a storage's account.
/// </summary>
internal sealed class StorageInfoService(IDbContextFactory<CommonDbContext> contextFactory) : StorageInfo.StorageInfoBase
{
    public override async Task<GetStorageResponse> GetStorage(GetStorageRequest request, ServerCallContext context)
    {
        await using var db = await contextFactory.CreateDbContextAsync(context.CancellationToken);
        var storage = await db.Storages.AsNoTracking().FirstOrDefaultAsync(s => s.Id == request.StorageId, context.CancellationToken);
        return storage is null
            ? new GetStorageResponse { Found = false }
            : new GetStorageResponse { Found = true, Storage = StorageClient.ToMessage(StoragesStandIn.ToNewStorage(storage)) };
    }

    public override async Task<GetStoragesResponse> GetStorages(GetStoragesRequest request, ServerCallContext context)
    {
        await using var db = await contextFactory.CreateDbContextAsync(context.CancellationToken);
        var storages = await db.Storages.AsNoTracking().OrderBy(s => s.CreatedAt).ToListAsync(context.CancellationToken);
        var response = new GetStoragesResponse();
        response.Storages.AddRange(storages.Select(s => StorageClient.ToMessage(StoragesStandIn.ToNewStorage(s))));
        return response;
    }

    public override async Task<GetStorageCredentialsResponse> GetStorageCredentials(GetStorageRequest request, ServerCallContext context)
    {
        await using var db = await contextFactory.CreateDbContextAsync(context.CancellationToken);
        var credentials = await (from storage in db.Storages
                where storage.Id == request.StorageId
                join account in db.Accounts on storage.AccountId equals account.Id
                select account.Credentials)
            .FirstOrDefaultAsync(context.CancellationToken);
        return credentials is null
            ? new GetStorageCredentialsResponse { Found = false }
            : new GetStorageCredentialsResponse { Found = true, Credentials = credentials };
    }
}
