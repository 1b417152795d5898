/*
 * Request to add a scan configuration. Its payload is written to JSON under the name Workflow
 * instead of the C# property name, and the DTO declared beside it holds the configuration fields.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddScanConfigurationEvent() : EventBusInternalLogMessage
{
    [JsonPropertyName("Workflow")]
    public required AddScanConfigurationEventDto ScanConfiguration { get; init; }
}

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed class AddScanConfigurationEventDto()
{
    public required string Name { get; init; }

    public string? ScanPoolId { get; init; }

    /// <summary>
    /// Both the sequence and its individual entries may be null.
    /// </summary>
    public IEnumerable<string?>? Rules { get; init; }

    public string? UserAgent { get; init; }

    public string? FailOverScanPoolId { get; init; }

    public required ScanProcessFlowDto ScanProcessFlow { get; init; }

    /// <summary>
    /// Unlike the other DTO members, Filters has a public setter, so it can be replaced after
    /// construction.
    /// </summary>
    public required AddFiltersDto Filters { get; set; }

    public bool IsIdentityScanningEnabled { get; init; }
    
    /// <summary>
    /// This value is not range-checked here. When it is absent from the JSON it stays at 0.
    /// </summary>
    public int ScanIntervalDays { get; init; }
}
