// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): DI registration.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Registers the bus factory and the tenant provider. The bus itself is created at start-up with
/// IEventBusFactory.CreateEventBus.
/// </summary>
public static class EventBusServiceCollectionExtensions
{
    public static IServiceCollection AddEventBus(this IServiceCollection services)
    {
        services.TryAddSingleton<IEventBusFactory, EventBusFactory>();
        services.TryAddSingleton<IEventBusTenantProvider, EnvironmentEventBusTenantProvider>();
        return services;
    }
}
