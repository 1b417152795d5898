using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the protocol-specific storage service to list the content (repositories, connections, organizations) of a storage. Content is the StorageMessage as JSON.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateStorageContentEvent() : EventBusInternalMessage
{
    public string StorageId { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public JsonObject Content { get; init; }
    public string? Search { get; init; }
    public Pagination? Pagination { get; init; }
    public List<PrioritizedRepositories>? PrioritizedRepositories { get; init; }
}
