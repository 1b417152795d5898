using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.CrossDomain;

/// <summary>
/// Asks the gateway to send a repository reference across the domain boundary.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class StartCrossDomainTransferEvent() : EventBusInternalMessage
{
    public string WorkflowId { get; init; }
    public string StorageId { get; init; }
    public string RepositoryId { get; init; }
    public string RepositoryName { get; init; }
    public string Reference { get; init; }
    public string? Organization { get; init; }
    public string TransmissionId { get; init; }
}
