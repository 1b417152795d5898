// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): creates and holds the bus.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Creates the process's bus connection once (at start-up) and hands it out afterwards.
/// </summary>
public interface IEventBusFactory
{
    /// <summary>
    /// Connects to the broker. Calling it again returns the bus already created.
    /// </summary>
    Task<IEventBus> CreateEventBus(EventBusConfig config, CancellationToken cancellationToken = default);

    /// <summary>
    /// The bus made by CreateEventBus; throws InvalidOperationException before that.
    /// </summary>
    IEventBus GetEventBusInstance();
}
