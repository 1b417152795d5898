/*
 * Bus data contract, built through the parameterless JsonConstructor; the result status comes from
 * RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Reply to GetPackageCvesEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetPackageCvesRpcResponse() : RpcResponse
{
    /// <summary>
    /// Null unless the replying side sets it; check Result first.
    /// </summary>
    public List<Cve>? Cves { get; init; }
}
