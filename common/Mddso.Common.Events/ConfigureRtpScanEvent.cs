/*
 * Carries new settings for an existing real-time scan, which is identified by ScanId, WorkflowId
 * and StorageId.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events;

/// <summary>
/// Configures an existing real-time scan.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ConfigureRtpScanEvent() : EventBusInternalLogMessage
{
    public string ScanId { get; init; }
    public string WorkflowId { get; init; }
    public string StorageId { get; init; }
    /// <summary>
    /// Name, base URL, scan config and partition are nullable and may arrive unset.
    /// </summary>
    public string? Name { get; init; }
    public string? MdssBaseUrl { get; init; }
    public ScanConfigDto? ScanConfigDto { get; init; }
    public string? ScanPartition { get; init; }
}
