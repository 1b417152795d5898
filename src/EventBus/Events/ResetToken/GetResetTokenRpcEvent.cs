/*
 * Request to fetch a reset token. The Input string and the ResetTokensQueryType are both required,
 * so code that builds the message must supply each.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ResetToken;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetResetTokenRpcEvent() : EventBusInternalMessage
{
    public required string Input { get; set; }

    public required ResetTokensQueryType QueryType { get; set; }
}
