using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// Asks the workflow manager to update a scan.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class UpdateScanEvent() : EventBusInternalLogMessage
{
    public string ScanId { get; init; }
    public string? Name { get; init; }
    public string? AdditionalProperties { get; init; }
}
