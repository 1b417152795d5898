using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;

namespace Mddso.Common.Events;

/// <summary>
/// Tells the service of a protocol that a cross-domain bundle arrived; the service pulls it from ServiceAddress over gRPC (InternalFileTransfer).
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class CrossDomainBundleReceivedEvent() : EventBusInternalMessage
{
    public ProtocolType ProtocolType { get; init; }
    public string ServiceAddress { get; init; }
    public string TransmissionId { get; init; }
    public string LowsideStorageName { get; init; }
    public string? Credentials { get; init; }
    public string? RepositoryName { get; init; }
    public string? Reference { get; init; }
    public string? Organization { get; init; }
}
