/*
 * Maps event names to fixed event bus routing options. Each name resolves to a direct binding with
 * its own queue and routing key on one shared exchange. The table is built once in the static
 * initializer and is only read afterwards.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.JobDispatcher;

internal static class JobDispatcherEvents
{
    private const string GatewayDispatcherExchange = "gateway_dispatcher";

    public const string LicenseValidation = "LicenseValidation";
    public const string ScheduleJobToScheduler = "ScheduleJobToScheduler";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            LicenseValidation, GetDirectEventBusOptions(
                "license_validation_queue",
                GatewayDispatcherExchange,
                "license_validation")
        },
        {
            ScheduleJobToScheduler, GetDirectEventBusOptions(
                "schedule_job_to_scheduler_queue",
                GatewayDispatcherExchange,
                "schedule_job_to_scheduler")
        }
    };

    private static EventBusOptions GetDirectEventBusOptions(
        string queueName,
        string exchange,
        string routingKey)
    {
        // Every entry uses exchange type "direct" and a default QueueOptions, so only the queue,
        // exchange and routing key differ between entries.
        return new EventBusOptions(queueName, exchange,
            "direct", routingKey, new QueueOptions());
    }

    /// <summary>
    /// Plain dictionary indexer: a key that is not in the table throws KeyNotFoundException, and a
    /// null key throws ArgumentNullException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }
}
