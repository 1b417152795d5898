using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events.Discovery;

/// <summary>
/// A storage in message form: enum values travel as ints.
/// </summary>
[Serializable]
public class StorageMessage
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public string? StorageFunctionality { get; init; }
    public StorageStatus? StorageStatus { get; init; }
    public string? Source { get; init; }
    public StorageType StorageType { get; init; }
    public string? AccountId { get; init; }
    public string? GroupId { get; init; }
    public string? WorkflowId { get; init; }
}
