/*
 * Reply to an add-scan-configuration request. ScanConfigurationId is dropped from the JSON output
 * when it is null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddScanConfigurationResponse() : RpcResponse
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ScanConfigurationId { get; init; }

    /// <summary>
    /// Init-only alias with no getter: JSON WorkflowId is read into ScanConfigurationId, and
    /// because Id cannot be read it is never serialized. For example, {"WorkflowId":"a1"} reads in
    /// as ScanConfigurationId "a1" and is written back out as "ScanConfigurationId":"a1".
    /// </summary>
    [JsonPropertyName("WorkflowId")]
    public string? Id
    {
        init => ScanConfigurationId = value;
    }
}
