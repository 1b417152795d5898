/*
 * Delete-key reply that adds no members, so everything it carries comes from the RpcResponse base.
 */
using System.Diagnostics.CodeAnalysis;
using LocalRpcResponse = jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteApiKeyRpcResponse : LocalRpcResponse
{
}
