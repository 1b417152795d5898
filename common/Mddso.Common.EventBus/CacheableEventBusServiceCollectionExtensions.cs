using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Common.EventBus;

/// <summary>
/// Registers ICacheableEventBusService. Needs an ICommonEventBusService and an IDistributedCache
/// registered by the host.
/// </summary>
public static class CacheableEventBusServiceCollectionExtensions
{
    public static IServiceCollection AddCacheableEventBusService(this IServiceCollection services)
    {
        services.TryAddSingleton<ICacheableEventBusService, CacheableEventBusService>();
        return services;
    }
}
