using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;

namespace Mddso.Common.Events.WebHooks;

/// <summary>
/// Asks the vendor-specific storage service to read a webhook payload.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ExtractScanMetadataRequest() : EventBusInternalLogMessage
{
    public VendorType StorageVendor { get; init; }
    public string Payload { get; init; }
    public string? StorageCredentials { get; init; }
    public string? StorageName { get; init; }
}
