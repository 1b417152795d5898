using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Scans;

/// <summary>
/// Asks the scan-details service to delete scans.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class DeleteScanEvent() : EventBusInternalLogMessage
{
    public IEnumerable<ScanDeleteInformation> Scans { get; init; }
}
