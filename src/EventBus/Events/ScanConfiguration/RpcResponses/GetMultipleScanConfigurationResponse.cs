/*
 * Reply listing scan configurations. The list is serialized under the JSON name Workflows and left
 * out entirely when it is null, so an empty list and a missing list look different on the wire.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanConfiguration;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class GetMultipleScanConfigurationResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("Workflows")]
    public List<ScanConfigurationDto>? ScanConfigurations { get; init; }
}
