using Grpc.Core;
using Grpc.Net.Client;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Grpc.Storage;
using Mddso.Common.Models;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// IStorageClient over the storage service's StorageInfo gRPC service, at STORAGE_SERVICE_GRPC_URL
/// (default http://localhost:5181).
/// </summary>
public sealed class StorageClient : IStorageClient, IDisposable
{
    /// <summary>
    /// Read once in the constructor, so changing the variable later does not affect an existing
    /// instance.
    /// </summary>
    public const string AddressVariable = "STORAGE_SERVICE_GRPC_URL";
    public const string DefaultAddress = "http://localhost:5181";

    private readonly GrpcChannel channel;
    private readonly StorageInfo.StorageInfoClient client;
    private readonly ILogger<StorageClient> logger;

    public StorageClient(ILogger<StorageClient> logger)
    {
        this.logger = logger;
        var address = Environment.GetEnvironmentVariable(AddressVariable);
        // A missing, empty or whitespace value falls back to DefaultAddress. The channel belongs
        // to this instance and is closed in Dispose.
        this.channel = GrpcChannel.ForAddress(string.IsNullOrWhiteSpace(address) ? DefaultAddress : address);
        this.client = new StorageInfo.StorageInfoClient(this.channel);
    }

    public async Task<NewStorage?> GetStorageInfo(string storageId, CancellationToken cancellationToken = default)
    {
        // Null or empty ids return null without an RPC, the same result as an unknown id.
        if (string.IsNullOrEmpty(storageId))
        {
            return null;
        }

        try
        {
            var response = await this.client.GetStorageAsync(new GetStorageRequest { StorageId = storageId }, cancellationToken: cancellationToken);
            // Callers get null both when the storage is not found and when the call fails.
            // ToNewStorage maps an absent status or type to enum value 0.
            return response.Found ? ToNewStorage(response.Storage) : null;
        }
        catch (RpcException ex)
        {
            // Only RpcException is turned into null; any other exception reaches the caller.
            this.logger.LogError(ex, "Could not read storage {StorageId} from the storage service", storageId);
            return null;
        }
    }

    public async Task<IEnumerable<GenericStorage?>?> GetStoragesInfo(CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await this.client.GetStoragesAsync(new GetStoragesRequest(), cancellationToken: cancellationToken);
            // Returns an empty list when the service has no storages, and null only when the call
            // fails.
            return response.Storages.Select(s => (GenericStorage?)ToNewStorage(s)).ToList();
        }
        catch (RpcException ex)
        {
            this.logger.LogError(ex, "Could not list storages from the storage service");
            return null;
        }
    }

    public async Task<string?> GetStorageCredentials(string storageId, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await this.client.GetStorageCredentialsAsync(new GetStorageRequest { StorageId = storageId }, cancellationToken: cancellationToken);
            // Null means either not found or a failed call; the two cannot be told apart here.
            return response.Found ? response.Credentials : null;
        }
        catch (RpcException ex)
        {
            this.logger.LogError(ex, "Could not read the credentials of storage {StorageId}", storageId);
            return null;
        }
    }

    /// <summary>
    /// Maps the wire form (ints for enums, empty strings for missing values) to a NewStorage.
    /// </summary>
    public static NewStorage ToNewStorage(StorageInfoMessage message) => new()
    {
        Id = message.Id,
        Name = message.Name,
        StorageFunctionality = NullIfEmpty(message.StorageFunctionality),
        Source = NullIfEmpty(message.Source),
        AccountId = NullIfEmpty(message.AccountId),
        GroupId = NullIfEmpty(message.GroupId),
        WorkflowId = NullIfEmpty(message.WorkflowId),
        StorageStatus = new NewStorageStatus
        {
            Message = NullIfEmpty(message.StorageStatus?.Message),
            StatusType = (StatusType)(message.StorageStatus?.StatusType ?? 0)
        },
        StorageType = new NewStorageType
        {
            Name = NullIfEmpty(message.StorageType?.Name),
            CategoryType = (CategoryType)(message.StorageType?.CategoryType ?? 0),
            ProtocolType = (ProtocolType)(message.StorageType?.ProtocolType ?? 0),
            VendorType = (VendorType)(message.StorageType?.VendorType ?? 0)
        }
    };

    /// <summary>
    /// Maps a NewStorage to its wire form (for the serving side).
    /// </summary>
    public static StorageInfoMessage ToMessage(NewStorage storage) => new()
    {
        Id = storage.Id ?? string.Empty,
        Name = storage.Name ?? string.Empty,
        StorageFunctionality = storage.StorageFunctionality ?? string.Empty,
        Source = storage.Source ?? string.Empty,
        AccountId = storage.AccountId ?? string.Empty,
        GroupId = storage.GroupId ?? string.Empty,
        WorkflowId = storage.WorkflowId ?? string.Empty,
        StorageStatus = new StorageStatusMessage
        {
            Message = storage.StorageStatus?.Message ?? string.Empty,
            StatusType = (int)(storage.StorageStatus?.StatusType ?? default)
        },
        StorageType = new StorageTypeMessage
        {
            Name = storage.StorageType?.Name ?? string.Empty,
            CategoryType = (int)(storage.StorageType?.CategoryType ?? default),
            ProtocolType = (int)(storage.StorageType?.ProtocolType ?? default),
            VendorType = (int)(storage.StorageType?.VendorType ?? default)
        }
    };

    /// <summary>
    /// Null and "" both become null. Because ToMessage writes null as "", a "" value sent through
    /// ToMessage and back comes out as null.
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;

    /// <summary>
    /// The client shares this channel, so no calls can be made after Dispose.
    /// </summary>
    public void Dispose() => this.channel.Dispose();
}
