using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
/// <summary>
/// Routes of the cross-domain transfer orchestration (exchange "cross_domain").
/// </summary>
public static class CrossDomainEvents
{
    private const string CrossDomainExchange = "cross_domain";

    public const string StartCrossDomainTransfer = "StartCrossDomainTransferEvent";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            StartCrossDomainTransfer, GetDirectEventBusOptions(
                "start_cross_domain_transfer_queue",
                CrossDomainExchange,
                "start_cross_domain_transfer")
        }
    };

    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// An unknown key throws KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }
}
