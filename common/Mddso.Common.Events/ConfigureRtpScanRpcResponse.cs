using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Reply to ConfigureRtpScanEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ConfigureRtpScanRpcResponse() : RpcResponse
{

}
