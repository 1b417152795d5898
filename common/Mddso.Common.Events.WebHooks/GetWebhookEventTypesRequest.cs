using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;

namespace Mddso.Common.Events.WebHooks;

/// <summary>
/// Asks the vendor-specific storage service which webhook event types it handles.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetWebhookEventTypesRequest() : EventBusInternalMessage
{
    public VendorType StorageVendor { get; init; }
}
