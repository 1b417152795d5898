/*
 * Starts the API's background work when the host starts. It awaits the event bus connection and
 * the database key check inline, then queues the scan, package, direct-file, cross-domain and
 * telemetry start-up routines to run once the application has fully started. Failures in the
 * queued routines are logged, not rethrown, and stopping only logs a message.
 */
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace Jalridex.Mddso.Api;

internal sealed class ApiServiceHostedService : IHostedService
{
    #region Construction (Injection)


    private readonly IHostApplicationLifetime appLifetime;

    private readonly IServiceProvider serviceProvider;
    private readonly IEventBusFactory eventBusFactory;

    private readonly ILogger<ApiServiceHostedService> logger;


    public ApiServiceHostedService(IHostApplicationLifetime appLifetime, IServiceProvider serviceProvider,
        IEventBusFactory eventBusFactory, ILogger<ApiServiceHostedService> logger)
    {
        this.appLifetime = appLifetime;
        this.serviceProvider = serviceProvider;
        this.eventBusFactory = eventBusFactory;
        this.logger = logger;
    }

    #endregion
    

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        Log.Information("Started");
        // The event bus is connected first, and a failure here propagates out of StartAsync,
        // unlike the key check below.
        await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        Log.Information("Event bus connection established.");


        // A failing key verification is logged as fatal but swallowed, so start-up carries on and
        // the services below are still registered.
        try
        {
            var dbKeyVerifier = serviceProvider.GetRequiredService<IDbKeyVerifier>();
            await dbKeyVerifier.OnStarted(cancellationToken);
        }
        catch (Exception e)
        {
            Log.Fatal(e, "An error occured while starting Database Key Verification service");
        }

        
        // These calls only register callbacks; no routine runs until ApplicationStarted fires,
        // after the host has finished starting.
        RegisterOnStarted("ScanService", ct => serviceProvider.GetRequiredService<IScanService>().OnStarted(ct), cancellationToken);
        RegisterOnStarted("PackagesService", ct => serviceProvider.GetRequiredService<IPackageService>().OnStarted(ct), cancellationToken);
        RegisterOnStarted("DirectFileService", ct => serviceProvider.GetRequiredService<IDirectFileService>().OnStarted(ct), cancellationToken);
        RegisterOnStarted("CrossDomainService", ct => serviceProvider.GetRequiredService<ICrossDomainService>().OnStarted(ct), cancellationToken);

        // Ensure InventoryMetrics is instantiated synchronously, before the
        // telemetry bootstrap is registered below.
        _ = serviceProvider.GetRequiredService<global::Mddso.Common.Telemetry.InventoryMetrics>();

        // Telemetry bootstrap last.
        RegisterOnStarted("telemetry", ct => serviceProvider.GetRequiredService<global::Mddso.Common.Telemetry.ITelemetryBootstrapper>().StartAsync(ct), cancellationToken);
        

        await Task.CompletedTask;
    }


    /// <summary>
    /// Runs onStarted on the thread pool from the ApplicationStarted notification, so a slow
    /// routine does not hold up other callbacks. The start-up token is captured: if it is already
    /// cancelled when the callback fires, Task.Run never invokes the routine and the logging
    /// continuation is cancelled too.
    /// </summary>
    private void RegisterOnStarted(string serviceName, Func<CancellationToken, Task> onStarted, CancellationToken cancellationToken)
    {
        appLifetime.ApplicationStarted.Register(() =>
        {
            Task.Run(() => onStarted(cancellationToken), cancellationToken)
                .ContinueWith(task =>
                {
                    // Only faults are logged; a cancelled routine leaves Exception null and passes
                    // silently.
                    if (task.Exception != null)
                    {
                        Log.Error(task.Exception, "An error occurred while starting {ServiceName}", serviceName);
                    }
                }, cancellationToken);
        });
    }


    /// <summary>
    /// No service is stopped here; shutdown only checks the token and logs.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        logger.LogInformation("Stopping services...");
        
        await Task.CompletedTask;
    }
}
