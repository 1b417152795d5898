// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): base of services that use the bus.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Base of a service built on the bus. The bus is looked up on first use, because services are
/// constructed by DI before the hosted service has created it.
/// </summary>
public abstract class EventBusServiceBase
{
    private readonly IEventBusFactory eventBusFactory;
    private IEventBus? eventBus;

    protected EventBusServiceBase(IEventBusFactory eventBusFactory)
    {
        this.eventBusFactory = eventBusFactory;
    }

    protected IEventBus EventBus => eventBus ??= eventBusFactory.GetEventBusInstance();
}
