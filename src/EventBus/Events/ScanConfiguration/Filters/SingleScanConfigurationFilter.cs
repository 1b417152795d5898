/*
 * Holds an optional identifier that picks out a single scan configuration.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.Filters;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed record SingleScanConfigurationFilter
{
    /// <summary>
    /// JSON uses the key WorkflowId, not ScanConfigurationId.
    /// </summary>
    [JsonPropertyName("WorkflowId")]
    public string? ScanConfigurationId { get; init; }
}
