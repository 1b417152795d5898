/*
 * Adds the scan, statistics, file and package repositories and their advanced-query variants to
 * the container, each scoped to the request scope.
 */
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Common.Data.Extensions;

/// <summary>
/// Registers the scan, file and package repositories (plain and advanced queries). Needs IDbContextFactory&lt;CommonDbContext&gt; registered.
/// </summary>
public static class ScanDataServiceCollectionExtensions
{
    public static IServiceCollection AddScanData(this IServiceCollection services)
    {
        // TryAddScoped keeps any registration made earlier for the same interface, so a host can
        // supply its own implementation, and calling AddScanData twice adds nothing new.
        services.TryAddScoped<IScanRepository, ScanRepository>();
        services.TryAddScoped<IScanStatisticsRepository, ScanStatisticsRepository>();
        services.TryAddScoped<jalridex.mdss.database.common.IFileRepository, FileRepository>();
        services.TryAddScoped<IPackageRepository, PackageRepository>();
        services.TryAddScoped<IScanAdvancedRepository, ScanAdvancedRepository>();
        services.TryAddScoped<IFileAdvancedRepository, FileAdvancedRepository>();
        return services;
    }
}
