/*
 * Event-bus lookup request for an API key that pairs a required ApiKeyQueryType with the required
 * string Value.
 */
using Mddso.Common.Events.ApiKey;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetApiKeyRpcEvent : EventBusInternalMessage
{
    public required ApiKeyQueryType QueryType { get; set; }

    public required string Value { get; set; }
}
