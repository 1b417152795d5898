/*
 * Bus data contract, built through the parameterless JsonConstructor; the result status comes from
 * RpcResponse.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Reply to GetPackageByIdEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetPackageByIdRpcResponse() : RpcResponse
{
    /// <summary>
    /// Null unless the replying side sets it; check Result first.
    /// </summary>
    public Package? Package { get; init; }
}
