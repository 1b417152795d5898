using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.Events;

/// <summary>
/// Query to the storage service; Content carries the query arguments (for example GetStorageByIdRequest).
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class StorageDbQueryMessage() : EventBusInternalMessage
{
    public DbQueryType DbQueryType { get; init; }
    public JsonObject? Content { get; init; }
}
