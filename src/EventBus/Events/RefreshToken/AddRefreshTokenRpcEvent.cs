/*
 * Request message carrying one auth token to add. The token is required, so code that constructs
 * the message must set it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddRefreshTokenRpcEvent() : EventBusInternalMessage
{
    public required AuthTokenDto AuthToken { get; set; }
}
