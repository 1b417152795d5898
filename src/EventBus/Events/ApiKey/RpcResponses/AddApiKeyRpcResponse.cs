/*
 * Reply to an add-key request that carries the key in AddedApiKey, which is declared neither
 * nullable nor required.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using LocalRpcResponse = jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddApiKeyRpcResponse : LocalRpcResponse
{
    public ApiKeyDto AddedApiKey { get; set; }
}
