/*
 * Event-bus request for Count audit log entries starting at StartIndex, optionally narrowed by an
 * AuditLogFilter.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Audit;

[Serializable]
public sealed class RetrieveLogsRpcEvent : EventBusInternalMessage
{
    public required int StartIndex { get; init; }
    public required int Count { get; init; }

    public AuditLogFilter? AuditLogFilter { get; init; }
}
