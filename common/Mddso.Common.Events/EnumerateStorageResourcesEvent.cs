using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;
using Mddso.Common.Models;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the protocol-specific storage service which resources (buckets, projects, registries) the credentials reach.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateStorageResourcesEvent() : EventBusInternalMessage
{
    public string StorageId { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public VendorType VendorType { get; init; }
    public JsonNode? StorageCredentials { get; init; }
}
