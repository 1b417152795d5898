using Mddso.Common.Models;

namespace Mddso.Common.Events.Discovery;

/// <summary>
/// Describes an object to discover: the vendor-specific details as JSON text, the protocol of its
/// storage and what triggered the discovery.
/// </summary>
[Serializable]
public sealed class ObjectDiscoveryInformation(string details)
{
    public string Details { get; init; } = details;
    public ProtocolType StorageProtocolType { get; init; }
    public ObjectDiscoveryType ObjectDiscoveryType { get; init; }
}
