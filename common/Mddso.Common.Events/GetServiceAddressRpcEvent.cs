// Minimal version written by the event-bus helper (needed by ICommonEventBusService); the owner of
// Mddso.Common.Events completes it.
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Request for the address of the service handling a protocol type or capability.
/// </summary>
public class GetServiceAddressRpcEvent : EventBusInternalMessage
{
}
