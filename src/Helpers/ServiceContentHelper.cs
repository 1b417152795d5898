/*
 * Lists a storage service's content and a repository's references by publishing RPC events over
 * the event bus, each stamped with the current tenant id. Get turns a failed reply into a
 * bad-request error or an empty result, and deserializes a successful one into ServiceContent.
 * When the reply is paged, Get moves its prioritized repository list into the cache. GetReferences
 * returns its reply unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Mddso.Common.EventBus;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Repositories;
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers;

public sealed class ServiceContentHelper(
    ICacheableEventBusService eventBusService,
    ILogger<ServiceContentHelper> logger,
    IEventBusTenantProvider tenantProvider,
    ICacheRepository cacheRepository) : IServiceContentHelper
{
    /// <summary>
    /// Pagination and prioritizedRepositories are forwarded as given; userId is used only for
    /// caching the prioritized repositories that come back with paged results.
    /// </summary>
    public async Task<ServiceContent> Get(
        StorageMessage storageMessage,
        string? filter = null,
        string? userId = null,
        string? search = null,
        Pagination? pagination = null,
        List<PrioritizedRepositories>? prioritizedRepositories = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The whole storage message is serialized and wrapped as a JsonObject for the request; if
        // that yields null, nothing is published and a ServiceContentLoaderException is thrown.
        var response = await eventBusService.PublishRpc<EnumerateStorageContentEvent, EnumerateStorageContentRpcResponse>(
            new EnumerateStorageContentEvent
            {
                TenantId = tenantProvider.TenantId,
                StorageId = storageMessage.Id,
                ProtocolType = (ProtocolType)storageMessage.StorageType.ProtocolType,
                Content = JsonObject.Create(JsonSerializer.SerializeToElement(storageMessage))
                          ?? throw new ServiceContentLoaderException("Failed to serialize storage message"),
                Search = search,
                Pagination = pagination,
                PrioritizedRepositories = prioritizedRepositories
            },
            cancellationToken);

        if (response.Result != RpcResponse.ResultType.Success)
        {
            // A failure that carries a message reaches the caller as a bad HTTP request with that
            // text. A failure without a message is logged as an expired access token and returns
            // an empty, unpaged result instead of throwing.
            if (response.ResponseMessage is not null)
                throw new BadHttpRequestException(response.ResponseMessage);
                
            logger.LogWarning("Access token for storage '{storageName}' has expired", storageMessage.Name);
            return new ServiceContent
            {
                Repositories = [],
                Connections = [],
                Organizations = [],
                Pagination = null,
                TotalRepositories = 0
            };
        }

        var jContent = response.Content?.ToJsonNode() ??
                       throw new ServiceContentLoaderException(
                           $"No JSON content for service ({storageMessage.Name};{storageMessage.Id})");

        var newResponse = JsonSerializer.Deserialize<ServiceContent>(jContent) ??
                          throw new ServiceContentLoaderException(
                              $"Unable to deserialize ({storageMessage.Name};{storageMessage.Id})");

        // A message already in the deserialized content is kept; the RPC-level message fills it
        // only when absent.
        newResponse.ResponseMessage ??= response.ResponseMessage;

        var responsePagination = newResponse.Pagination;
        // When the reply names a prioritized-repositories reference, the list is cached under that
        // key with the user's expiration options (user id "" if none), and the user is linked to
        // the key. The list is then removed from the returned content, so only the reference
        // travels back.
        if (responsePagination?.PrioritizedRepositoriesReference is not null)
        {
            var cacheOptions = await cacheRepository.GetCacheExpirationOptions(userId ?? "", cancellationToken);

            await cacheRepository.SetValue(responsePagination.PrioritizedRepositoriesReference,
                newResponse.PrioritizedRepositories!,
                cacheOptions,
                cancellationToken);

            await cacheRepository.SetCacheKey(userId, responsePagination.PrioritizedRepositoriesReference, cacheOptions, cancellationToken);

            newResponse.PrioritizedRepositories = null;
        }


        return newResponse ??
               throw new ServiceContentLoaderException(
                   $"Unable to deserialize ({storageMessage.Name};{storageMessage.Id})");
    }

    /// <summary>
    /// Unlike Get, the RPC result type is not checked. The stored credentials string must parse as
    /// JSON; a literal null parses to null and is rejected before publishing.
    /// </summary>
    public async Task<EnumerateRepositoryReferenceResponse> GetReferences(GetReferencesRequest request,
        string? search = null, Pagination? pagination = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var response = await eventBusService.PublishRpc<EnumerateRepositoryReferencesEvent, EnumerateRepositoryReferenceResponse>(
            new EnumerateRepositoryReferencesEvent
            {
                TenantId = tenantProvider.TenantId,
                StorageId = request.StorageId,
                ProtocolType = request.ProtocolType,
                VendorType = request.VendorType,
                RepositoryId = request.RepositoryId,
                StorageCredentials = JsonNode.Parse(request.StorageCredentials) ?? throw new ServiceContentLoaderException("Failed to parse service credentials for service with Id: " + request.StorageId),
                Search = search,
                Pagination = pagination
            },
            cancellationToken);

        return response;
    }
}
