using jalridex.mdss.eventbus.common;
using Mddso.Common.Events;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Bus operations shared by the product's services: RPCs routed by message type, service-address
/// discovery and the cross-domain bundle notice.
/// </summary>
public interface ICommonEventBusService
{
    /// <summary>
    /// Sends the message on the route of its type and waits for the reply.
    /// </summary>
    Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new();

    /// <summary>
    /// Asks the service handling a protocol type (or capability) for its address.
    /// </summary>
    Task<GetServiceAddressRpcResponse> PublishGetServiceAddressRpc(GetServiceAddressRpcEvent message,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Answers service-address requests made for the given capability.
    /// </summary>
    Task SubscribeToGetServiceAddressRpc(
        Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction,
        ServiceCapability serviceCapability,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Tells the service handling the bundle's protocol type that a cross-domain bundle arrived.
    /// </summary>
    Task PublishCrossDomainBundleReceivedEvent(CrossDomainBundleReceivedEvent message,
        CancellationToken cancellationToken = default);
}
