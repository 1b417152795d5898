namespace Mddso.Common.Telemetry;

/// <summary>
/// Starts the product's telemetry once the application has started.
/// </summary>
public interface ITelemetryBootstrapper
{
    Task StartAsync(CancellationToken cancellationToken);
}
