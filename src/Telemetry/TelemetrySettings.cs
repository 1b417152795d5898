using Mddso.Common.Telemetry;
using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;

namespace Jalridex.Mddso.Api.Telemetry;

/// <summary>
/// The deployment's telemetry settings, with collector API keys in plain text.
/// </summary>
public sealed record TelemetrySettings
{
    public bool Enabled { get; init; }

    public bool SendToJalridexEnabled { get; init; }

    public IReadOnlyList<MdsscTelemetryCollector> Collectors { get; init; } = [];

    /// <summary>
    /// The settings as shown to clients: API keys reduced to whether one is set.
    /// </summary>
    public TelemetrySettingsDto ToDto() => new()
    {
        SendToJalridexEnabled = SendToJalridexEnabled,
        Collectors = Collectors.Select(c => new TelemetryCollectorDto
        {
            Type = c.Type,
            EndpointUrl = c.EndpointUrl,
            MetricProtocol = c.MetricProtocol,
            HasApiKey = !string.IsNullOrEmpty(c.ApiKey)
        }).ToList()
    };
}
