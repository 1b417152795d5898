// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): broker connection settings.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Broker connection settings. The broker address comes from the RABBITMQ_URL environment variable
/// (an amqp:// URI), defaulting to the local broker with the guest account.
/// </summary>
public class EventBusConfig
{
    public const string UrlEnvironmentVariable = "RABBITMQ_URL";
    public const string DefaultUrl = "amqp://guest:guest@localhost:5672/";

    public string Url { get; init; } =
        Environment.GetEnvironmentVariable(UrlEnvironmentVariable) is { Length: > 0 } url ? url : DefaultUrl;

    /// <summary>
    /// Name shown for the connection in the broker's management view.
    /// </summary>
    public string ClientName { get; init; } = AppDomain.CurrentDomain.FriendlyName;

    /// <summary>
    /// How long PublishRpc waits for a reply when the route sets no timeout of its own.
    /// </summary>
    public TimeSpan RpcTimeout { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Connection attempts made before CreateEventBus gives up (the broker may still be starting).
    /// </summary>
    public int ConnectAttempts { get; init; } = 6;

    /// <summary>
    /// Messages a subscription handles at the same time.
    /// </summary>
    public ushort ConsumerConcurrency { get; init; } = 8;
}
