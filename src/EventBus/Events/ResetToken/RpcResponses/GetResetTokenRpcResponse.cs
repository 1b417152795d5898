/*
 * Reply to a get-reset-token request. It carries at most one ResetTokenDto, which is nullable, so
 * a reply may hold no token.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class GetResetTokenRpcResponse() : RpcResponse
{
    public ResetTokenDto? ResetToken { get; set; }
}
