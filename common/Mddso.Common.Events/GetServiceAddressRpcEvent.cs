using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Events;

/// <summary>
/// Asks which address serves a protocol (or a capability) on the internal network.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetServiceAddressRpcEvent() : EventBusInternalMessage
{
    public ProtocolType? ProtocolType { get; init; }
    public ServiceCapability? ServiceCapabilities { get; init; }
}
