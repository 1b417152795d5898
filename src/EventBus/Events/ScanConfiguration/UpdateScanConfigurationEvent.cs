/*
 * Request to update one scan configuration. The id is serialized as WorkflowId and the new
 * configuration data as Workflow, and both are required and init-only.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateScanConfigurationEvent() : EventBusInternalLogMessage
{
    [JsonPropertyName("WorkflowId")]
    public required string ScanConfigurationId { get; init; }

    [JsonPropertyName("Workflow")]
    public required UpdateScanConfigurationEventDto ScanConfiguration { get; init; }
}
