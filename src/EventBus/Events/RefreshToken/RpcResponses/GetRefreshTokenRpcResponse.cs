/*
 * Reply to a get-refresh-token request with two nullable slots, one for a single token and one for
 * a token sequence. Nothing here forces either of them to be set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class GetRefreshTokenRpcResponse() : RpcResponse
{
    public AuthTokenDto? RefreshToken { get; set; }

    public IEnumerable<AuthTokenDto>? AuthTokens { get; set; }
}
