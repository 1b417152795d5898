/*
 * Request to delete refresh tokens. It pairs a required DeleteRefreshTokenQueryType with an
 * optional Input string, which may be left null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteRefreshTokenRpcEvent() : EventBusInternalMessage
{
    public required DeleteRefreshTokenQueryType Type { get; set; }

    public string? Input { get; set; }
}
