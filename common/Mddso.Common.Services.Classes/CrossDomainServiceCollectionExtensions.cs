using jalridex.mdss.eventbus.common;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Registers the cross-domain services (lowside/highside configurations, notifications, transfer
/// tracker) and the resource tracker. Needs AddCommonData (context factory, IManagedAesFactory).
/// </summary>
public static class CrossDomainServiceCollectionExtensions
{
    public static IServiceCollection AddCrossDomainServices(this IServiceCollection services)
    {
        services.TryAddSingleton<IEventBusTenantProvider, EnvironmentEventBusTenantProvider>();

        // Scoped because the token encryption uses the scoped settings repository.
        services.TryAddScoped<ILowsideConfigService, LowsideConfigService>();
        services.TryAddScoped<IHighsideConfigService, HighsideConfigService>();
        services.TryAddScoped<ICrossDomainNotificationService, CrossDomainNotificationService>();

        // Stateless over the context factory, so hosted services can hold them.
        services.TryAddSingleton<ICrossDomainTransferTracker, CrossDomainTransferTracker>();
        services.TryAddSingleton<IResourceTracker, ResourceTracker>();

        return services;
    }
}
