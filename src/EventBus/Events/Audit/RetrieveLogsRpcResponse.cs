/*
 * Reply to a log retrieval request that holds the entries and a total count; each property is left
 * out of the serialized JSON when it is null.
 */
using Jalridex.Mddso.Api.Models.Audit;
using System.Text.Json.Serialization;
using LocalRpcResponse = jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Api.EventBus.Events.Audit;

[Serializable]
public sealed class RetrieveLogsRpcResponse : LocalRpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<AuditLogRpcMessage>? Entries { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? TotalCount { get; init; }
}
