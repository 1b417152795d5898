using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ApiKey;

/// <summary>
/// Asks user management for every API key matching the query.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetApiKeysRpcEvent() : EventBusInternalMessage
{
    public ApiKeyQueryType QueryType { get; init; }
    public string Value { get; init; }
}
