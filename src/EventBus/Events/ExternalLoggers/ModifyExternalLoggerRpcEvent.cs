/*
 * Request to change an external logger configuration; Config is declared non-nullable but holds
 * null until it is assigned.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

public sealed class ModifyExternalLoggerRpcEvent : EventBusInternalMessage
{
    public required ExternalLoggerOperationType OperationType { get; init; }

    public ExternalLoggerConfigRpcMessage Config { get; set; } = null!;
}
