/*
 * Holds the enumerated resource names in one init-only list, which stays null when the reply
 * carries none.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

/// <summary>
/// Reply to EnumerateStorageResourcesEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateStorageResourcesResponse() : RpcResponse
{
    public IEnumerable<string>? Resources { get; init; }
}
