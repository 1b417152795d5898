/*
 * Reply types for storage RPC calls, each extending RpcResponse; the delete reply adds no fields.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddStorageEventRpcResponse : RpcResponse
{
    /// <summary>
    /// Written and read under the JSON name "Storage", so the C# name SerializedStorage does not
    /// appear in the payload.
    /// </summary>
    [JsonPropertyName("Storage")] public string? SerializedStorage { get; init; }
    public IEnumerable<string>? SupportedEventTypes { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class DeleteServiceRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class UpdateStorageEventRpcResponse : RpcResponse
{
    /// <summary>
    /// Both the new and the previous storage states travel as strings.
    /// </summary>
    public string? UpdatedStorage { get; init; }
    public string? OldStorage { get; init; }
}
