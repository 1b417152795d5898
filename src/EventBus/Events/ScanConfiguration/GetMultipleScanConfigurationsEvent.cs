/*
 * Request for several scan configurations. The filter is serialized under the JSON name
 * MultipleWorkflowsFilter, and its type is imported from the ScanInstance.Filters namespace, not
 * from ScanConfiguration.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetMultipleScanConfigurationsEvent() : EventBusInternalMessage
{
    [JsonPropertyName("MultipleWorkflowsFilter")]
    public required MultipleScanConfigurationsFilter MultipleScanConfigurationsFilter { get; init; }
}
