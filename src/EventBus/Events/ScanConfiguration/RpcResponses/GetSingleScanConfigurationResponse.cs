/*
 * Reply carrying one scan configuration. It is serialized under the JSON name Workflow and left
 * out of the output entirely when it is null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanConfiguration;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class GetSingleScanConfigurationResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("Workflow")]
    public ScanConfigurationDto? ScanConfiguration { get; init; }
}
