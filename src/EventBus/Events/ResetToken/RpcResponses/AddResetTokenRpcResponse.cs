/*
 * Empty reply to an add-reset-token request that adds no members to its RpcResponse base.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class AddResetTokenRpcResponse() : RpcResponse
{
}
