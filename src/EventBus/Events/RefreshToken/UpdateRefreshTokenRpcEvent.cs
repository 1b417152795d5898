/*
 * Request to update one refresh token, named by the required RefreshTokenId. ExpirationTime is
 * optional and may be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateRefreshTokenRpcEvent() : EventBusInternalMessage
{
    public required string RefreshTokenId { get; set; }

    public DateTime? ExpirationTime { get; set; }
}
