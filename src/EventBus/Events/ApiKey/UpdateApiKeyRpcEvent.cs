/*
 * Event-bus update request that pairs the identifier of the key to change with an UpdateApiKeyDto;
 * both properties are required.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateApiKeyRpcEvent : EventBusInternalMessage
{
    public required string ApiKeyId { get; set; }
    public required UpdateApiKeyDto ApiKey { get; set; }
}
