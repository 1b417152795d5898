using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Discovery;

/// <summary>
/// What the storage service needs to create or update a storage. StorageFunctionality is JSON text.
/// </summary>
[Serializable]
public sealed class StorageInformation
{
    public string Name { get; init; }
    public string? Source { get; init; }
    public VendorType VendorType { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public string? StorageFunctionality { get; init; }
    public string? AccountId { get; init; }
    public string? GroupId { get; init; }
    public string? WorkflowId { get; init; }
    public StorageStatus? StorageStatus { get; init; }
    public string? Credentials { get; init; }
    public IEnumerable<string>? SupportedEventTypes { get; init; }
}
