/*
 * Abstract base for logger connection settings. The JsonDerivedType attributes register two
 * subclasses under their class names as type discriminators, so System.Text.Json can write and
 * read the concrete subclass through this base type.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

[JsonDerivedType(typeof(SyslogUdpConnectionSettingsRpcMessage), nameof(SyslogUdpConnectionSettingsRpcMessage))]
[JsonDerivedType(typeof(KafkaConnectionSettingsRpcMessage), nameof(KafkaConnectionSettingsRpcMessage))]
[Serializable]
public abstract class ExternalLoggerConnectionSettingsRpcMessage;
