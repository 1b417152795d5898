/*
 * Message type that declares no members beyond those of its EventBusInternalMessage base.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.JobDispatcher;

[method: JsonConstructor]
[Serializable]
internal sealed class LicenseValidationEvent() : EventBusInternalMessage
{
}
