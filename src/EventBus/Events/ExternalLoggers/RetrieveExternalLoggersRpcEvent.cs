/*
 * Request for external logger configurations; it adds no members of its own.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

[Serializable]
public sealed class RetrieveExternalLoggersRpcEvent : EventBusInternalMessage
{
}
