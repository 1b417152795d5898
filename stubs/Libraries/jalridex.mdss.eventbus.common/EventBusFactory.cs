// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): RabbitMQ bus factory.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Makes one RabbitMQ bus per process; register as a singleton. Disposing it closes the connection.
/// </summary>
public sealed class EventBusFactory(ILoggerFactory? loggerFactory = null) : IEventBusFactory, IAsyncDisposable
{
    private readonly SemaphoreSlim createLock = new(1, 1);
    private RabbitMqEventBus? eventBus;

    public async Task<IEventBus> CreateEventBus(EventBusConfig config, CancellationToken cancellationToken = default)
    {
        if (eventBus is not null)
        {
            return eventBus;
        }

        await createLock.WaitAsync(cancellationToken);
        try
        {
            eventBus ??= await RabbitMqEventBus.Connect(config,
                (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<RabbitMqEventBus>(), cancellationToken);
            return eventBus;
        }
        finally
        {
            createLock.Release();
        }
    }

    public IEventBus GetEventBusInstance() =>
        eventBus ?? throw new InvalidOperationException("The event bus has not been created yet (call CreateEventBus first).");

    public async ValueTask DisposeAsync()
    {
        if (eventBus is not null)
        {
            await eventBus.DisposeAsync();
            eventBus = null;
        }
    }
}
