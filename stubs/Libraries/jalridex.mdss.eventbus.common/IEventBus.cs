// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): the bus itself.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// A connection to the message broker. Publishing declares the route (exchange, queue, binding)
/// when first used, so messages wait in the queue until a subscriber consumes them.
/// </summary>
public interface IEventBus
{
    /// <summary>
    /// Fire-and-forget: sends the message on the route and returns once the broker has it.
    /// </summary>
    Task Publish<TMessage>(TMessage message, EventBusOptions options, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage;

    /// <summary>
    /// Sends the message on the route and waits for the subscriber's reply. When no reply arrives
    /// in time, returns a TResponse whose Result is Error instead of waiting forever.
    /// </summary>
    Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, EventBusOptions options,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new();

    /// <summary>
    /// Consumes the route's queue, handing each message to the callback.
    /// </summary>
    Task Subscribe<TMessage>(EventBusOptions options, Func<TMessage, CancellationToken, Task> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage;

    /// <summary>
    /// Consumes the route's queue and answers each request with the callback's response, sent to
    /// the requester's reply queue with its correlation id. A failing callback is answered with
    /// InternalError (BadRequest when the request cannot be read).
    /// </summary>
    Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options,
        Func<TMessage, CancellationToken, Task<TResponse>> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse;
}
