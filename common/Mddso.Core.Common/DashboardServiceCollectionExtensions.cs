/*
 * Registers the memory cache, the lifetime option, the scan reader, the response builder and both
 * caches as singletons that share one memory cache.
 */
using Mddso.Core.Common.Caching;
using Mddso.Core.Common.Dashboard;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Core.Common;

/// <summary>
/// Registers the dashboard builder and caches. Needs IDbContextFactory&lt;CommonDbContext&gt; registered.
/// </summary>
public static class DashboardServiceCollectionExtensions
{
    public static IServiceCollection AddDashboard(this IServiceCollection services, Action<DashboardCacheOptions>? configure = null)
    {
        services.AddMemoryCache();
        services.AddOptions<DashboardCacheOptions>();
        if (configure is not null)
        {
            // This runs only when a configure action is given; otherwise the lifetime stays at 60
            // seconds unless it is configured elsewhere.
            services.Configure(configure);
        }

        // TryAdd keeps any registration made earlier, so a replacement registered before this call
        // wins.
        services.TryAddSingleton<DashboardScanPointsReader>();
        services.TryAddSingleton<IDashboardResponseBuilder, DashboardResponseBuilder>();
        services.TryAddSingleton<IDashboardResponseCache, DashboardResponseCache>();
        services.TryAddSingleton<ITopRiskyRepositoriesCache, TopRiskyRepositoriesCache>();
        return services;
    }
}
