using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events.Discovery;

namespace Mddso.Common.Events.WebHooks;

/// <summary>
/// Tells the discovery service about an object found through a webhook.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class WebHookDiscoveryObjectEvent() : EventBusInternalMessage
{
    public string ScanId { get; init; }
    public ObjectDiscoveryInformation DiscoveryInformation { get; init; }
}
