/*
 * Adds a read-through cache to the generic RPC of an inner event bus service. The cache is read
 * first, and the bus is asked on a miss or a failed read. Only Success replies are written back,
 * with a fixed expiry. The other members forward unchanged to the same inner service, which the
 * cached path also uses on a miss.
 */
using System.Security.Cryptography;
using System.Text.Json;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.EventBus;

/// <summary>
/// Caches successful RPC replies in the distributed cache under the message type and a SHA-256 of
/// the request's JSON. Failed replies are not cached, and a cache that cannot be reached only costs
/// the round trip. Called through ICommonEventBusService, every call goes to the bus uncached.
/// </summary>
public sealed class CacheableEventBusService(
    ICommonEventBusService eventBusService,
    IDistributedCache cache,
    ILogger<CacheableEventBusService> logger) : ICacheableEventBusService, ICommonEventBusService
{
    /// <summary>
    /// Shared prefix of every key written here, keeping these entries apart from other users of the
    /// same cache.
    /// </summary>
    private const string KeyPrefix = "MDDSO:EventBusRpc:";

    /// <summary>
    /// How long a reply stays cached.
    /// </summary>
    public static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(2);

    public async Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        // A null message or an already cancelled token throws before the cache is touched.
        ArgumentNullException.ThrowIfNull(message);
        cancellationToken.ThrowIfCancellationRequested();

        var key = CacheKey(message);
        try
        {
            var cached = await cache.GetAsync(key, cancellationToken);
            // A corrupt entry makes Deserialize throw, which the catch below logs before falling
            // through to the bus; an entry holding JSON null also falls through.
            if (cached is not null && JsonSerializer.Deserialize<TResponse>(cached) is { } hit)
            {
                return hit;
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The filter lets cancellation propagate instead of logging it as a cache fault.
            logger.LogWarning(e, "RPC reply cache: reading {Key} failed; asking the bus", key);
        }

        var response = await eventBusService.PublishRpc<TMessage, TResponse>(message, cancellationToken);
        // Failure replies go back uncached, so the next identical request asks the bus again.
        if (response.Result != RpcResponse.ResultType.Success)
        {
            return response;
        }

        try
        {
            // Serializing with the runtime type keeps the properties of a derived reply; the
            // expiry is absolute, so cache hits do not extend it.
            await cache.SetAsync(key, JsonSerializer.SerializeToUtf8Bytes(response, response.GetType()),
                new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = CacheDuration },
                cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            logger.LogWarning(e, "RPC reply cache: writing {Key} failed", key);
        }

        return response;
    }

    /// <summary>
    /// Explicit implementation, picked only when the object is typed as ICommonEventBusService;
    /// calls through the class or ICacheableEventBusService reach the cached method.
    /// </summary>
    Task<TResponse> ICommonEventBusService.PublishRpc<TMessage, TResponse>(TMessage message,
        CancellationToken cancellationToken) =>
        eventBusService.PublishRpc<TMessage, TResponse>(message, cancellationToken);

    public Task<GetServiceAddressRpcResponse> PublishGetServiceAddressRpc(GetServiceAddressRpcEvent message,
        CancellationToken cancellationToken = default) =>
        eventBusService.PublishGetServiceAddressRpc(message, cancellationToken);

    public Task SubscribeToGetServiceAddressRpc(
        Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction,
        ServiceCapability serviceCapability,
        CancellationToken cancellationToken = default) =>
        eventBusService.SubscribeToGetServiceAddressRpc(callbackFunction, serviceCapability, cancellationToken);

    public Task PublishCrossDomainBundleReceivedEvent(CrossDomainBundleReceivedEvent message,
        CancellationToken cancellationToken = default) =>
        eventBusService.PublishCrossDomainBundleReceivedEvent(message, cancellationToken);

    private static string CacheKey<TMessage>(TMessage message) where TMessage : EventBusInternalMessage
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(message, message.GetType());
        // Example: a GetScanEvent gives the prefix, then GetScanEvent, a colon and 64 hex
        // characters; any differing property value, such as a paging field, changes the hash.
        return $"{KeyPrefix}{message.GetType().Name}:{Convert.ToHexString(SHA256.HashData(json))}";
    }
}
