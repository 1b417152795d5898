/*
 * Request for one scan configuration, selected by a required filter. The filter is serialized
 * under the JSON name SingleWorkflowFilter rather than its property name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.Filters;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetSingleScanConfigurationEvent() : EventBusInternalMessage
{
    [JsonPropertyName("SingleWorkflowFilter")]
    public required SingleScanConfigurationFilter SingleScanConfigurationFilter { get; init; }
}
