using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Routes of the internal services (exchange "internal_services"): service-address discovery and
/// bundle notices, one queue per protocol type or capability. Callers build the queue and routing
/// key per message.
/// </summary>
public static class InternalServiceEvents
{
    /// <summary>
    /// Builds settings for a "direct" exchange, so a message goes only to queues bound with exactly
    /// the same routing key.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(
        string queueName,
        string exchange,
        string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }
}
