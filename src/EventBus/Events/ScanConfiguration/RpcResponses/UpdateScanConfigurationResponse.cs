/*
 * Empty reply to an update-scan-configuration request that adds no members to its RpcResponse
 * base.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;

[method: JsonConstructor]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class UpdateScanConfigurationResponse() : RpcResponse
{
}
