/*
 * Maps audit event names to event-bus routing settings. A caller looks up RetrieveLogs through
 * GetOptions and receives a direct-exchange configuration with its queue, exchange and routing
 * key.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Audit;

internal static class AuditEvents
{
    public const string RetrieveLogs = nameof(RetrieveLogs);

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for any key other than RetrieveLogs.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey) =>
        new (
            QueueName: queueName,
            Exchange: exchange,
            ExchangeType: "direct",
            RoutingKey: routingKey
        );

    private static readonly Dictionary<string, EventBusOptions> Options = new Dictionary<string, EventBusOptions>
    {
        {
            RetrieveLogs,
            GetDirectEventBusOptions(
                queueName: "retrieve_logs_queue",
                exchange: "gateway_logging",
                routingKey: "retrieve_logs"
            )
        }
    };
}
