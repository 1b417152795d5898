/*
 * Declares an asynchronous factory that turns a telemetry collector request DTO into an
 * MdsscTelemetryCollector, with a token so callers can cancel the build.
 */
namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry
{
    using System.Threading;
    using System.Threading.Tasks;

    using global::Mddso.Common.Telemetry;

    using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

    public interface ITelemetryCollectorFactory
    {
        Task<MdsscTelemetryCollector> BuildAsync(TelemetryCollectorRequestDto dto,
                                                                 CancellationToken cancellationToken);
    }
}
