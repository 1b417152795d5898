using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Routes from the gateway to the protocol- or vendor-specific storage services (exchange
/// "api_to_specific_storage"). Their queue and routing key carry the protocol or vendor, so callers
/// build them per message.
/// </summary>
public static class ApiToStorageEvents
{
    /// <summary>
    /// How long an RPC on these routes waits for its reply: the storage services talk to remote
    /// registries and repositories, which can take much longer than a local service.
    /// </summary>
    public static readonly TimeSpan RpcTimeout = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Settings for a "direct" exchange whose RPCs wait up to RpcTimeout for the reply.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptionsWithTimeout(
        string queueName,
        string exchange,
        string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey) { RpcTimeout = RpcTimeout };
    }
}
