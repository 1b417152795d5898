/*
 * Reply to an update-key request, carrying the key in UpdatedApiKey, which is nullable and may
 * stay unset.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using LocalRpcResponse = jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class UpdateApiKeyRpcResponse : LocalRpcResponse
{
    public ApiKeyDto? UpdatedApiKey { get; set; }
}
