using Microsoft.EntityFrameworkCore;
using RedLockNet;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
/// DI wiring for the monitored-files feature — its own Postgres context + repository and the artifact store.
/// </summary>
public static class MonitoredFilesFeatureExtensions
{
    /// <summary>
    /// Registers the feature: its DbContext factory + repository, the artifact store, the scan comparison
    /// service, the scan trigger and the CVE reader, and — when a shared folder is configured — the Redis lock
    /// factory plus the rescan, watch-folder and staging-cleanup background services.
    /// </summary>
    public static IServiceCollection AddMonitoredFilesFeature(this IServiceCollection services, IConfiguration configuration)
    {
        // Looked up in order: the ConnectionStrings section, then a top-level key, then the raw
        // environment variable; the first non-null value wins.
        var connectionString = configuration.GetConnectionString("POSTGRESQL_URL")
            ?? configuration["POSTGRESQL_URL"]
            ?? Environment.GetEnvironmentVariable("POSTGRESQL_URL");

        // A factory rather than a scoped context, so the singleton hosted services can create a
        // short-lived context per unit of work.
        services.AddDbContextFactory<MonitoredFilesDbContext>(options => options.UseNpgsql(connectionString));
        services.AddTransient<IMonitoredFileRepository, MonitoredFileRepository>();
        services.AddTransient<IArtifactStore, DiskArtifactStore>();
        services.AddTransient<IScanComparisonService, ScanComparisonService>();
        services.AddTransient<IMonitoredFileScanTrigger, MonitoredFileScanTrigger>();
        services.AddTransient<IScanCveReader, ScanCveReader>();

        // Checked once at startup; without a shared folder, neither the lock factory nor any sweep
        // service is registered.
        if (DiskArtifactStore.IsConfigured)
        {
            // RedLock-style leader election for the sweeps, so that across replicas only one runs each sweep.
            // The multiplexer shares the pod's existing Redis connection.
            services.AddSingleton<IDistributedLockFactory>(serviceProvider =>
                RedLockFactory.Create(new List<RedLockMultiplexer>
                {
                    new(serviceProvider.GetRequiredService<IConnectionMultiplexer>()),
                }));
            services.AddHostedService<MonitoredFileRescanBackgroundService>();
            services.AddHostedService<MonitoredFileWatchFolderBackgroundService>();
            services.AddHostedService<MonitoredFileStagingCleanupBackgroundService>();
        }

        return services;
    }
}
