/*
 * Reply listing external logger configurations; Entries is nullable and may be absent.
 */
using LocalRpcResponse = jalridex.mdss.eventbus.common.RpcResponse;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

[Serializable]
public sealed class RetrieveExternalLoggersRpcResponse : LocalRpcResponse
{
    public IEnumerable<ExternalLoggerConfigRpcMessage>? Entries { get; set; }
}
