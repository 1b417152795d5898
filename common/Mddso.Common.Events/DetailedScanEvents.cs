using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
/// <summary>
/// Routes of the scan-details service (exchange "scan_details"): detailed scan results, scan
/// processing and deletion, and scheduled-scan queries.
/// </summary>
public static class DetailedScanEvents
{
    private const string ScanDetailsExchange = "scan_details";

    public const string GetScheduledScanQueryDbEvent = "GetScheduledScanQueryDbEvent";
    public const string GetDetailedScanEvent = "GetDetailedScanEvent";
    public const string DeleteScanEvent = "DeleteScanEvent";
    public const string ProcessScan = "ProcessScan";
    public const string ProcessScannedFile = "ProcessScannedFile";

    /// <summary>
    /// The queue name is the routing key plus "_queue"; GetDetailedScanEvent matches the explicit
    /// route the detailed-scan responder subscribes with.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            GetScheduledScanQueryDbEvent, GetDirectEventBusOptions(
                "get_scheduled_scan_query_db_queue",
                ScanDetailsExchange,
                "get_scheduled_scan_query_db")
        },
        {
            GetDetailedScanEvent, GetDirectEventBusOptions(
                "get_detailed_scan_queue",
                ScanDetailsExchange,
                "get_detailed_scan")
        },
        {
            DeleteScanEvent, GetDirectEventBusOptions(
                "delete_scan_queue",
                ScanDetailsExchange,
                "delete_scan")
        },
        {
            ProcessScan, GetDirectEventBusOptions(
                "process_scan_queue",
                ScanDetailsExchange,
                "process_scan")
        },
        {
            ProcessScannedFile, GetDirectEventBusOptions(
                "process_scanned_file_queue",
                ScanDetailsExchange,
                "process_scanned_file")
        }
    };

    /// <summary>
    /// Builds settings for a "direct" exchange, so a message goes only to queues bound with exactly
    /// the same routing key.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(
        string queueName,
        string exchange,
        string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// An unknown key throws KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }
}
