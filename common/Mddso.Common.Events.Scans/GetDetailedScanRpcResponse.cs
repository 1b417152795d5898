/*
 * Bus data contract, built through the parameterless JsonConstructor; the result status comes from
 * RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// Reply to GetDetailedScanRpcEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetDetailedScanRpcResponse() : RpcResponse
{
    /// <summary>
    /// Null unless the replying side sets it; check Result before reading it.
    /// </summary>
    public CoreScanResultRest? CoreScanResultRest { get; init; }
}
