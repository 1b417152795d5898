using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
/// <summary>
/// Routes from the gateway to the discovery service (exchange "gateway_discovery").
/// </summary>
public static class GatewayToDiscoveryEvents
{
    private const string GatewayDiscoveryExchange = "gateway_discovery";

    public const string WebHookDiscoveryObject = "WebHookDiscoveryObject";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            WebHookDiscoveryObject, GetDirectEventBusOptions(
                "webhook_discovery_object_queue",
                GatewayDiscoveryExchange,
                "webhook_discovery_object")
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
