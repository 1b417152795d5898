/*
 * Maps the two external logger event names to their event-bus settings. Both use a direct exchange
 * with the same name, with separate queues and routing keys, and callers fetch an entry by key
 * through GetOptions.
 */
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

public static class ExternalLoggerEvents
{
    public const string ModifyExternalLogger = nameof(ModifyExternalLogger);
    public const string RetrieveExternalLoggers = nameof(RetrieveExternalLoggers);

    /// <summary>
    /// Any key other than ModifyExternalLogger or RetrieveExternalLoggers throws
    /// KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
        => Options[key];

    private static readonly Dictionary<string, EventBusOptions> Options = new Dictionary<string, EventBusOptions>
    {
        {
            ModifyExternalLogger,
            new EventBusOptions(
                QueueName: "modify_external_logger_queue",
                Exchange: "gateway_logging",
                ExchangeType: "direct",
                RoutingKey: "modify_external_logger"
            )
        },
        {
            RetrieveExternalLoggers,
            new EventBusOptions(
                QueueName: "retrieve_external_loggers_queue",
                Exchange: "gateway_logging",
                ExchangeType: "direct",
                RoutingKey: "retrieve_external_loggers"
            )
        }
    };
}
