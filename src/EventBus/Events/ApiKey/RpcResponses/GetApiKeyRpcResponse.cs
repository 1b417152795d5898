/*
 * Reply to an API key lookup; ApiKey is nullable and init-only, so a reply may hold no key.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using LocalRpcResponse = jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetApiKeyRpcResponse : LocalRpcResponse
{
    public ApiKeyDto? ApiKey { get; init; }
}
