/*
 * Reply to a delete-refresh-token request. DeletedCount is nullable, so a reply may carry no count
 * at all.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class DeleteRefreshTokenRpcResponse() : RpcResponse
{
    public long? DeletedCount { get; set; }
}
