using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Reply to CreateRtpScanEvent with the id of the created scan.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class CreateRtpScanRpcResponse() : RpcResponse
{
    public string? ScanId { get; init; }
}
