/*
 * Event-bus message carrying the AddApiKeyDto to create; the required modifier makes every
 * initializer supply ApiKey.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddApiKeyRpcEvent : EventBusInternalMessage
{
    public required AddApiKeyDto ApiKey { get; set; }
}
