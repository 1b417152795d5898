using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the protocol-specific storage service for the references (branches, tags, versions) of a repository.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateRepositoryReferencesEvent() : EventBusInternalMessage
{
    public string StorageId { get; init; }
    public string RepositoryId { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public VendorType VendorType { get; init; }
    public JsonNode? StorageCredentials { get; init; }
    public string? Search { get; init; }
    public Pagination? Pagination { get; init; }
}
