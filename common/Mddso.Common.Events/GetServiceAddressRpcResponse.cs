using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Reply to GetServiceAddressRpcEvent: the address (host or URL) of the service.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetServiceAddressRpcResponse() : RpcResponse
{
    public string? ServiceAddress { get; init; }
}
