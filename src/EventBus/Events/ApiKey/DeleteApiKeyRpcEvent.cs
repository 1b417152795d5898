/*
 * Event-bus message naming, by identifier, the API key to delete; ApiKeyId must be set at
 * construction.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteApiKeyRpcEvent : EventBusInternalMessage
{
    public required string ApiKeyId { get; init; }
}
