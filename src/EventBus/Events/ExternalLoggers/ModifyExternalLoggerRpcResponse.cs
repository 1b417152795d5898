/*
 * Reply to an external logger change that reports a ResultType outcome and, optionally, the
 * resulting configuration.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

public sealed class ModifyExternalLoggerRpcResponse : RpcResponse
{
    /// <summary>
    /// When not assigned, Result is Success, because Success is the enum's first member and default
    /// value.
    /// </summary>
    public ResultType Result { get; set; }

    public ExternalLoggerConfigRpcMessage? Config { get; set; }

    public enum ResultType
    {
        Success,
        Failed,
        FailedToTestConfiguration,
        FailedSameConfiguration,
        FailedAlreadyEnabledDisabled,
        FailedNotFound,
        FailedNumberOfIntegrationsExceeded,
    }
}
