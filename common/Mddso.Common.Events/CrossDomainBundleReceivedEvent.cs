// Minimal version written by the event-bus helper (needed by ICommonEventBusService); the owner of
// Mddso.Common.Events completes it.
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Notice that a cross-domain bundle has arrived.
/// </summary>
public class CrossDomainBundleReceivedEvent : EventBusInternalMessage
{
}
