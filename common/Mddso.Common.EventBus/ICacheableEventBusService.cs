using jalridex.mdss.eventbus.common;

namespace Mddso.Common.EventBus;

/// <summary>
/// RPCs whose successful replies are cached for a short time, keyed by the request's JSON, so
/// repeated identical requests (paging through a storage's content) are answered without a round
/// trip. The implementation is also an ICommonEventBusService whose calls bypass the cache.
/// </summary>
public interface ICacheableEventBusService
{
    Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new();
}
