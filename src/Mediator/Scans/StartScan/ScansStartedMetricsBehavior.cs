using System.Diagnostics;
using MediatR;
using Mddso.Common.Telemetry;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;

namespace Jalridex.Mddso.Api.Mediator.Scans.StartScan;

/// <summary>
/// MediatR pipeline behavior that records the scans-started counter
/// for every successful response that <b>created new scans</b>
/// (i.e. <see cref="StartScanCommandResponse.ScanIds"/> is non-empty).
/// On failure responses or when no scan IDs are returned it is a no-op.
/// <para>
/// The behavior also tags the current <see cref="Activity"/> with a
/// <c>scan.id</c> tag carrying the new scan IDs.
/// </para>
/// </summary>
/// <typeparam name="TRequest">The MediatR request type.</typeparam>
/// <typeparam name="TResponse">The MediatR response type. Always derived from <see cref="StartScanCommandResponse"/>.</typeparam>
internal sealed class ScansStartedMetricsBehavior<TRequest, TResponse>
    : IPipelineBehavior<TRequest, TResponse>
    where TResponse : StartScanCommandResponse
{
    private readonly ScanMetrics _scanMetrics;

    /// <summary>The activity tag carrying the new scan IDs.</summary>
    private const string ScanIdTag = "scan.id";

    public ScansStartedMetricsBehavior(ScanMetrics scanMetrics)
    {
        _scanMetrics = scanMetrics;
    }

    public async Task<TResponse> Handle(
        TRequest request,
        RequestHandlerDelegate<TResponse> next,
        CancellationToken cancellationToken)
    {
        // The handler runs first; metrics depend on its response, so nothing is recorded when it
        // throws.
        var response = await next();

        // The ids are copied into an array so they are enumerated only once, and null becomes an
        // empty array.
        var scanIds = response.ScanIds?.ToArray() ?? [];

        // A success without scan ids records nothing. For example, three ids record a count of 3.
        if (response.Result == HandlerResponse.ResultType.Success && scanIds.Length > 0)
        {
            _scanMetrics.RecordScansStarted(
                scanCount: scanIds.Length,
                protocol: response.ProtocolType?.ToString() ?? string.Empty,
                triggerEvent: response.TriggerEvent ?? string.Empty);

            // Tag the current activity with the new scan IDs.
            Activity.Current?.SetTag(ScanIdTag, scanIds);
        }

        return response;
    }
}
