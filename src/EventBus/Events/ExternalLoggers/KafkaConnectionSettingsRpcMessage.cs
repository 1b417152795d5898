/*
 * Kafka connection settings that extend the shared external logger settings with a server list, a
 * topic and configuration text.
 */
namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

[Serializable]
public sealed class KafkaConnectionSettingsRpcMessage : ExternalLoggerConnectionSettingsRpcMessage
{
    public string? ServerAddressWithPortList { get; set; }

    public string? Topic { get; init; }

    public string? Configuration { get; set; }
}
