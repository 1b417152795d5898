/*
 * Request to fetch refresh tokens. Both the Input string and the RefreshTokensQueryType are
 * required, so neither can be left out when the message is built in code.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetRefreshTokenRpcEvent() : EventBusInternalMessage
{
    public required string Input { get; set; }

    public required RefreshTokensQueryType QueryType { get; set; }
}
