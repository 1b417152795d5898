/*
 * Bus data contract, built through the parameterless JsonConstructor; the result status comes from
 * RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Core.Common.Scans;

namespace Mddso.Common.Events.Scans.GetScan;

/// <summary>
/// Reply to GetScanEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetScanEventRpcResponse() : RpcResponse
{
    /// <summary>
    /// Null unless the replying side sets it; check Result first.
    /// </summary>
    public List<ScanDto>? Scans { get; init; }
}
