using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Connections;

/// <summary>
/// Reply to TestConnectionEvent; Success means the connection works.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class TestConnectionEventRpcResponse() : RpcResponse
{

}
