// Stand-in for the platform's storage service and its protocol-specific storage and connections services:
// answers the gateway's storage routes (exchange "storages": add, update, delete, query) on the shared
// database (table storages), and the per-protocol routes (enumerate content, resources and repository
// references; test a connection) for connections to a local source (see LocalSource.cs). Not the real services.
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.Storage;
using Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;
using Jalridex.Mddso.Api.Models;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events;
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Storages;

/// <summary>
/// Subscribes the storage routes and, for each protocol of <see cref="LocalProtocols"/>, the enumeration
/// and connection-test routes.
/// </summary>
internal sealed class StoragesStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<StoragesStandIn> logger) : IHostedService
{
    /// <summary>
    /// The protocols a local source is reached with: a folder of files, or a git repository.
    /// </summary>
    public static readonly ProtocolType[] LocalProtocols = [ProtocolType.DirectFile, ProtocolType.Git];

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.SubscribeRpc<AddStorageEvent, AddStorageEventRpcResponse>(
            StorageEvents.GetOptions(StorageEvents.AddStorageEvent), AddStorage, cancellationToken);
        await bus.SubscribeRpc<UpdateStorageEvent, UpdateStorageEventRpcResponse>(
            StorageEvents.GetOptions(StorageEvents.UpdateStorageEvent), UpdateStorage, cancellationToken);
        await bus.SubscribeRpc<DeleteStorageEvent, DeleteServiceRpcResponse>(
            StorageEvents.GetOptions(StorageEvents.DeleteStorageEvent), DeleteStorage, cancellationToken);
        await bus.SubscribeRpc<StorageDbQueryMessage, StorageDbQueryRpcResponse>(
            StorageEvents.GetOptions(StorageEvents.StorageDbQueryEvent), QueryStorages, cancellationToken);

        foreach (var protocol in LocalProtocols)
        {
            await bus.SubscribeRpc<EnumerateStorageContentEvent, EnumerateStorageContentRpcResponse>(
                SpecificStorageRoute("enumerate_storage_content", protocol), EnumerateContent, cancellationToken);
            await bus.SubscribeRpc<EnumerateStorageResourcesEvent, EnumerateStorageResourcesResponse>(
                SpecificStorageRoute("enumerate_storage_resources_content", protocol), EnumerateResources, cancellationToken);
            await bus.SubscribeRpc<EnumerateRepositoryReferencesEvent, EnumerateRepositoryReferenceResponse>(
                SpecificStorageRoute("enumerate_repository_references", protocol), EnumerateReferences, cancellationToken);
            var testRoute = $"test_connection_{protocol}_queue";
            await bus.SubscribeRpc<TestConnectionEvent, TestConnectionEventRpcResponse>(
                ConnectionsEvents.GetDirectEventBusOptions(testRoute, "connections_events", testRoute), TestConnection,
                cancellationToken);
        }

        logger.LogInformation("Storage stand-in is answering on the storage routes and for protocols {Protocols}.",
            string.Join(", ", LocalProtocols));
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// The gateway's per-protocol route: queue lower-cased, routing key as the protocol is spelled.
    /// </summary>
    private static EventBusOptions SpecificStorageRoute(string prefix, ProtocolType protocol) =>
        ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"{prefix}_{protocol}".ToLower(), "api_to_specific_storage",
            $"{prefix}_{protocol}");

    private async Task<AddStorageEventRpcResponse> AddStorage(AddStorageEvent request, CancellationToken cancellationToken)
    {
        var information = request.StorageInformation;
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (await Refusal(context, information?.Name, null, cancellationToken) is { } refusal)
        {
            return new AddStorageEventRpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = refusal };
        }

        var storage = new Storage();
        Apply(storage, information!);
        context.Storages.Add(storage);
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Storage {StorageId} '{Name}' added.", storage.Id, storage.Name);
        return new AddStorageEventRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = "Storage was added successfully.",
            SerializedStorage = JsonSerializer.Serialize(ToNewStorage(storage)),
            SupportedEventTypes = storage.SupportedEventTypes
        };
    }

    private async Task<UpdateStorageEventRpcResponse> UpdateStorage(UpdateStorageEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var storage = await context.Storages.FirstOrDefaultAsync(s => s.Id == request.StorageId, cancellationToken);
        if (storage is null)
        {
            return new UpdateStorageEventRpcResponse
            {
                Result = RpcResponse.ResultType.NotFound,
                ResponseMessage = $"No storage has the id '{request.StorageId}'."
            };
        }

        if (await Refusal(context, request.StorageInformation?.Name, storage.Id, cancellationToken) is { } refusal)
        {
            return new UpdateStorageEventRpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = refusal };
        }

        var old = JsonSerializer.Serialize(ToNewStorage(storage));
        Apply(storage, request.StorageInformation!);
        storage.UpdatedAt = DateTime.UtcNow;
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Storage {StorageId} updated ('{Name}').", storage.Id, storage.Name);
        return new UpdateStorageEventRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = "Storage was updated successfully.",
            OldStorage = old,
            UpdatedStorage = JsonSerializer.Serialize(ToNewStorage(storage))
        };
    }

    private async Task<DeleteServiceRpcResponse> DeleteStorage(DeleteStorageEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var deleted = await context.Storages.Where(s => s.Id == request.StorageId).ExecuteDeleteAsync(cancellationToken);
        logger.LogInformation("Storage {StorageId}: {Count} deleted.", request.StorageId, deleted);
        return deleted == 0
            ? new DeleteServiceRpcResponse
            {
                Result = RpcResponse.ResultType.NotFound, ResponseMessage = $"No storage has the id '{request.StorageId}'."
            }
            : new DeleteServiceRpcResponse { Result = RpcResponse.ResultType.Success, ResponseMessage = "Storage was deleted." };
    }

    /// <summary>
    /// One storage by id or by name (Content), or every storage (ListContent); NotFound when none matches.
    /// </summary>
    private async Task<StorageDbQueryRpcResponse> QueryStorages(StorageDbQueryMessage request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var storages = context.Storages.AsNoTracking();
        var argument = request.Content?[request.DbQueryType == DbQueryType.GetStorageByName ? "Name" : "Id"]?.GetValue<string>();
        switch (request.DbQueryType)
        {
            case DbQueryType.GetStorageById or DbQueryType.GetStorageByName:
                var storage = await (request.DbQueryType == DbQueryType.GetStorageById
                        ? storages.Where(s => s.Id == argument)
                        : storages.Where(s => s.Name == argument))
                    .FirstOrDefaultAsync(cancellationToken);
                return storage is null
                    ? new StorageDbQueryRpcResponse
                    {
                        Result = RpcResponse.ResultType.NotFound, ResponseMessage = $"No storage matches '{argument}'."
                    }
                    : new StorageDbQueryRpcResponse
                    {
                        Result = RpcResponse.ResultType.Success,
                        Content = JsonSerializer.SerializeToNode(ToNewStorage(storage))!.AsObject()
                    };
            case DbQueryType.GetServiceList or DbQueryType.GetAll:
                var all = await storages.OrderBy(s => s.CreatedAt).ToListAsync(cancellationToken);
                return new StorageDbQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    ListContent = all.Select(s => JsonSerializer.Serialize(ToNewStorage(s))).ToList()
                };
            default:
                return new StorageDbQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.BadRequest,
                    ResponseMessage = $"The storage service does not answer {request.DbQueryType} queries."
                };
        }
    }

    /// <summary>
    /// The repositories at the connection's address, searched by name and paged.
    /// </summary>
    private Task<EnumerateStorageContentRpcResponse> EnumerateContent(EnumerateStorageContentEvent request, CancellationToken cancellationToken)
    {
        var message = request.Content.Deserialize<StorageMessage>();
        return Task.FromResult(WithSource(message?.Source, message?.Name, error => new EnumerateStorageContentRpcResponse
        {
            Result = RpcResponse.ResultType.Error, ResponseMessage = error
        }, address =>
        {
            var repositories = Search(LocalSource.Repositories(address), r => r.Name, request.Search);
            var content = new ServiceContent
            {
                Repositories = Page(repositories, request.Pagination).Select(r => new RepositoryServiceContent
                {
                    Id = r.Id,
                    Name = r.Name,
                    Private = true,
                    CreatedAt = r.CreatedAt,
                    LastActivityAt = r.LastActivityAt,
                    DefaultReference = r.DefaultReference,
                    NameWithNamespace = r.Name,
                    EmptyRepo = r.Empty,
                    Type = r.IsGit ? "git" : "folder",
                    Url = r.Path
                }).ToList(),
                Connections = [],
                Organizations = [],
                Pagination = request.Pagination,
                TotalRepositories = repositories.Count
            };
            return new EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                Content = JsonSerializer.SerializeToNode(content)!.AsObject()
            };
        }));
    }

    /// <summary>
    /// What the connection reaches at its address: the names of its repositories.
    /// </summary>
    private async Task<EnumerateStorageResourcesResponse> EnumerateResources(EnumerateStorageResourcesEvent request, CancellationToken cancellationToken)
    {
        var storage = await Find(request.StorageId, cancellationToken);
        return WithSource(storage?.Source, storage?.Name ?? request.StorageId, error => new EnumerateStorageResourcesResponse
        {
            Result = RpcResponse.ResultType.Error, ResponseMessage = error
        }, address => new EnumerateStorageResourcesResponse
        {
            Result = RpcResponse.ResultType.Success,
            Resources = LocalSource.Repositories(address).Select(r => r.Name).ToList()
        });
    }

    /// <summary>
    /// The branches and tags of one repository of the connection, searched and paged.
    /// </summary>
    private async Task<EnumerateRepositoryReferenceResponse> EnumerateReferences(EnumerateRepositoryReferencesEvent request, CancellationToken cancellationToken)
    {
        var storage = await Find(request.StorageId, cancellationToken);
        return WithSource(storage?.Source, storage?.Name ?? request.StorageId, error => new EnumerateRepositoryReferenceResponse
        {
            Result = RpcResponse.ResultType.Error, ResponseMessage = error
        }, address =>
        {
            if (LocalSource.FindRepository(address, request.RepositoryId) is not { } repository)
            {
                return new EnumerateRepositoryReferenceResponse
                {
                    Result = RpcResponse.ResultType.NotFound,
                    ResponseMessage = $"The connection has no repository '{request.RepositoryId}'."
                };
            }

            var (branches, tags, defaultReference) = LocalSource.References(repository);
            var references = Search([..branches, ..tags], r => r, request.Search);
            return new EnumerateRepositoryReferenceResponse
            {
                Result = RpcResponse.ResultType.Success,
                References = Page(references, request.Pagination).ToList(),
                DefaultReference = defaultReference,
                TotalReferences = (uint)references.Count
            };
        });
    }

    /// <summary>
    /// Succeeds when the connection's address exists and can be listed.
    /// </summary>
    private Task<TestConnectionEventRpcResponse> TestConnection(TestConnectionEvent request, CancellationToken cancellationToken) =>
        Task.FromResult(WithSource(request.Service?.Source, request.Service?.Name, error => new TestConnectionEventRpcResponse
        {
            Result = RpcResponse.ResultType.Error,
            ResponseMessage = error,
            ResponseMessageParams = new Dictionary<string, string> { ["address"] = LocalSource.AddressOf(request.Service?.Source) ?? "" }
        }, address => new TestConnectionEventRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = $"{LocalSource.Repositories(address).Count} repositories reachable at {address}."
        }));

    /// <summary>
    /// Runs <paramref name="answer"/> with the address the source names, or answers with
    /// <paramref name="fail"/> when the address is missing, does not exist or cannot be read.
    /// </summary>
    private T WithSource<T>(string? source, string? name, Func<string, T> fail, Func<string, T> answer)
    {
        var address = LocalSource.AddressOf(source);
        if (!LocalSource.Exists(address))
        {
            return fail(address is null
                ? $"Connection '{name}' names no address (Source.Url)."
                : $"The address '{address}' of connection '{name}' does not exist.");
        }

        try
        {
            return answer(address!);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            logger.LogWarning(e, "Reading the local source {Address} failed.", address);
            return fail($"The address '{address}' of connection '{name}' could not be read: {e.Message}");
        }
    }

    private async Task<Storage?> Find(string storageId, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Storages.AsNoTracking().FirstOrDefaultAsync(s => s.Id == storageId, cancellationToken);
    }

    /// <summary>
    /// Why a storage cannot take this name (empty, or another storage has it), or null.
    /// </summary>
    private static async Task<string?> Refusal(CommonDbContext context, string? name, string? ownId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "A storage needs a name.";
        }

        return await context.Storages.AnyAsync(s => s.Name == name && s.Id != ownId, cancellationToken)
            ? $"A storage named '{name}' already exists."
            : null;
    }

    private static void Apply(Storage storage, StorageInformation information)
    {
        storage.Name = information.Name;
        storage.Source = information.Source;
        storage.ProtocolType = information.ProtocolType;
        storage.VendorType = information.VendorType;
        storage.StorageFunctionality = information.StorageFunctionality;
        storage.AccountId = information.AccountId;
        storage.GroupId = information.GroupId;
        storage.WorkflowId = information.WorkflowId;
        storage.StatusType = (StatusType)(information.StorageStatus?.StatusType ?? 0);
        storage.StatusMessage = information.StorageStatus?.Message;
        storage.SupportedEventTypes = information.SupportedEventTypes?.ToList() ?? storage.SupportedEventTypes;
    }

    internal static NewStorage ToNewStorage(Storage storage) => new()
    {
        Id = storage.Id,
        Name = storage.Name,
        Source = storage.Source,
        StorageFunctionality = storage.StorageFunctionality,
        AccountId = storage.AccountId,
        GroupId = storage.GroupId,
        WorkflowId = storage.WorkflowId,
        StorageStatus = new NewStorageStatus { StatusType = storage.StatusType, Message = storage.StatusMessage },
        StorageType = new NewStorageType
        {
            Name = storage.ProtocolType.ToString(),
            CategoryType = storage.ProtocolType.GetCategory(),
            ProtocolType = storage.ProtocolType,
            VendorType = storage.VendorType
        }
    };

    private static List<T> Search<T>(IEnumerable<T> items, Func<T, string> name, string? search) =>
        items.Where(i => string.IsNullOrEmpty(search) || name(i).Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// One page (numbers from 1) when a page size is given; everything otherwise.
    /// </summary>
    private static IEnumerable<T> Page<T>(IReadOnlyList<T> items, Pagination? pagination) =>
        pagination?.PageSize is { } size ? items.Skip((Math.Max(pagination.PageNumber ?? 1, 1) - 1) * size).Take(size) : items;
}
