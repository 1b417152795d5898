using Microsoft.Extensions.Options;
using Jalridex.Mddso.Api.Configuration;
using Jalridex.Mddso.Api.Services.Interfaces;

namespace Jalridex.Mddso.Api.Services.Classes;

/// <summary>
/// Runs the stuck-file recovery sweep on a configurable cadence for the lifetime of the process.
/// Sweep failures are logged and swallowed so a transient error can never stop the hosted service.
/// </summary>
public class StuckFileRecoveryHostedService(
    IServiceScopeFactory scopeFactory,
    IOptions<StuckFileRecoveryOptions> options,
    ILogger<StuckFileRecoveryHostedService> logger) : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly IOptions<StuckFileRecoveryOptions> _options = options;
    private readonly ILogger<StuckFileRecoveryHostedService> _logger = logger;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var recovery = _options.Value;
        if (!recovery.Enabled)
        {
            _logger.LogInformation("Stuck-file recovery disabled");
            return;
        }

        // The first sweep runs only after one full interval, not at startup.
        using var timer = new PeriodicTimer(recovery.SweepInterval);

        // Stopping the host makes the wait throw OperationCanceledException, which ends the loop.
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                // Each sweep gets a fresh scope so scoped dependencies such as repositories are
                // not held across sweeps.
                await using var scope = _scopeFactory.CreateAsyncScope();
                var recoveryService = scope.ServiceProvider.GetRequiredService<IStuckFileRecoveryService>();
                await recoveryService.Sweep(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so shutdown is not logged as a failed sweep and the
                // loop stops.
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Stuck-file recovery sweep failed");
            }
        }
    }
}
