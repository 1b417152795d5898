/*
 * Request to delete reset tokens, keyed by a required UserId string that must be set at
 * construction.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ResetToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteResetTokenRpcEvent() : EventBusInternalMessage
{
    public required string UserId { get; set; }
}
