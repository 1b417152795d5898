using Mddso.Common.Events.Discovery;

namespace Mddso.Common.Events.WebHooks;

/// <summary>
/// An object found through a webhook, to be discovered for a scan.
/// </summary>
[Serializable]
public class WebHookDiscoveryObject
{
    public string? ScanId { get; init; }
    public ObjectDiscoveryInformation? DiscoveryInformation { get; init; }
}
