// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): one route on the bus.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// A route: the exchange (and its type) a message is published to with RoutingKey, and the queue
/// bound to it from which the subscriber consumes.
/// </summary>
public record EventBusOptions(
    string QueueName,
    string Exchange,
    string ExchangeType,
    string RoutingKey,
    QueueOptions? QueueOptions = null)
{
    /// <summary>
    /// How long PublishRpc waits for the reply on this route; null uses EventBusConfig.RpcTimeout.
    /// </summary>
    public TimeSpan? RpcTimeout { get; init; }
}
