/*
 * Reply to a start request that may create several scans. ScanIds is omitted from the JSON when it
 * is null.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;

[method: JsonConstructor]
[Serializable]
public sealed class StartScansRpcResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<string>? ScanIds { get; init; }

    /// <summary>
    /// The branch and tag lists, protocol type, and the repository, service, workflow and trigger
    /// strings are all required and init-only, so each must be supplied even when ScanIds is
    /// absent.
    /// </summary>
    public required IEnumerable<string> BranchesUsedForScanning { get; init; }

    public required IEnumerable<string> TagsUsedForScanning { get; init; }

    public required ProtocolType ProtocolType { get; init; }

    public required string RepositoryId { get; init; }

    public required string RepositoryName { get; init; }

    public required string ServiceId { get; init; }

    public required string WorkflowId { get; init; }

    public required string WorkflowName { get; init; }

    public required string TriggerEvent { get; init; }
}
