/*
 * Request to delete one scan configuration. Its id is serialized under the JSON name WorkflowId,
 * so the name on the wire differs from the property name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteScanConfigurationEvent() : EventBusInternalLogMessage
{
    [JsonPropertyName("WorkflowId")]
    public required string ScanConfigurationId { get; init; }
}
