using Mddso.Common.Telemetry;
using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Mediator.Settings.Telemetry;

/// <summary>
/// Builds a user-configured (Custom) OTLP collector from the request DTO after checking it: the
/// endpoint must be an absolute http(s) address and the protocol one of the OTLP metric protocols.
/// Throws <see cref="ArgumentException"/> when the DTO is not valid.
/// </summary>
public sealed class TelemetryCollectorFactory : ITelemetryCollectorFactory
{
    /// <summary>
    /// OTLP protocols accepted for metrics export.
    /// </summary>
    public static readonly IReadOnlyList<string> SupportedProtocols = ["grpc", "http/protobuf", "http/json"];

    public Task<MdsscTelemetryCollector> BuildAsync(TelemetryCollectorRequestDto dto, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(dto);
        cancellationToken.ThrowIfCancellationRequested();

        var endpointUrl = dto.EndpointUrl?.Trim() ?? string.Empty;
        if (!Uri.TryCreate(endpointUrl, UriKind.Absolute, out var endpoint)
            || (endpoint.Scheme != Uri.UriSchemeHttp && endpoint.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException($"The collector endpoint '{dto.EndpointUrl}' is not an absolute http or https URL.",
                nameof(dto));
        }

        var protocol = dto.MetricProtocol?.Trim().ToLowerInvariant() ?? string.Empty;
        if (!SupportedProtocols.Contains(protocol))
        {
            throw new ArgumentException(
                $"The metric protocol '{dto.MetricProtocol}' is not supported; use one of: {string.Join(", ", SupportedProtocols)}.",
                nameof(dto));
        }

        return Task.FromResult(new MdsscTelemetryCollector
        {
            Type = TelemetryCollectorType.Custom,
            EndpointUrl = endpointUrl,
            MetricProtocol = protocol,
            ApiKey = string.IsNullOrWhiteSpace(dto.ApiKey) ? null : dto.ApiKey
        });
    }
}
