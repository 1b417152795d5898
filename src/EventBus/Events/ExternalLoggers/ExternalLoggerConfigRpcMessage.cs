/*
 * Carries one external logger's id, enabled flag, logger type and optional connection settings as
 * an RPC payload.
 */
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

public sealed class ExternalLoggerConfigRpcMessage
{
    public string? Id { get; set; }
    public bool IsEnabled { get; set; }
    public ExternalLoggerType LoggerType { get; set; }
    public ExternalLoggerConnectionSettingsRpcMessage? ConnectionSettings { get; set; }
}
