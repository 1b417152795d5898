/*
 * Request message carrying one required ResetTokenDto to add. Because the DTO is required, it must
 * be set when the message is constructed in code.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ResetToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddResetTokenRpcEvent() : EventBusInternalMessage
{
    public required ResetTokenDto ResetToken { get; set; }
}
