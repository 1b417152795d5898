/*
 * Carries the reply to a Teams connection test: a single IsValid flag on top of RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Teams;

/// <summary>
/// Reply to TestTeamsConnectionEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class TestTeamsConnectionRpcResponse() : RpcResponse
{
    public bool IsValid { get; init; }
}
