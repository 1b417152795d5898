/*
 * Syslog-over-UDP connection settings, one of the two subclasses registered on the settings base.
 * The empty primary constructor is marked as the constructor System.Text.Json uses.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

[method: JsonConstructor]
[Serializable]
public sealed class SyslogUdpConnectionSettingsRpcMessage() : ExternalLoggerConnectionSettingsRpcMessage
{
    public string? ServerAddress { get; set; }
    public int Port { get; set; }
    public SyslogFacility Facility { get; set; }
    public SyslogOutputFormat Format { get; set; }
}
