/*
 * Maps workflow-manager event names to message-bus options, grouped into scan instance, scan pool,
 * scan, scan configuration, scheduled scan and real-time protection entries. Callers pass one of
 * the public constants to GetOptions, which reads the private dictionary built once at type
 * initialization. Every entry goes through GetDirectEventBusOptions, so all use the "direct" type
 * and differ by queue, exchange and routing key.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
internal static class WorkflowManagerEvents
{
    /// <summary>
    /// Five private exchange names; the scan exchange also carries both real-time protection
    /// entries.
    /// </summary>
    private const string ScanExchange = "scan";
    private const string ScanInstanceExchange = "scan_instance";
    private const string ScanPoolExchange = "scan_pool";
    private const string ScanScheduleExchange = "scheduled_scan";
    /// <summary>
    /// Scan configuration entries use this workflow exchange and workflow-named queues.
    /// </summary>
    private const string MdssWorkflowExchange = "workflow";

    /// <summary>
    /// Key strings all end in "Event"; GetMultipleScanInstances is "GetMultipleScanInstanceEvent",
    /// in the singular, and must be used exactly as written.
    /// </summary>
    public const string AddScanInstance = "AddScanInstanceEvent";
    public const string UpdateScanInstance = "UpdateScanInstanceEvent";
    public const string DeleteScanInstance = "DeleteScanInstanceEvent";
    public const string GetSingleScanInstance = "GetSingleScanInstanceEvent";
    public const string GetMultipleScanInstances = "GetMultipleScanInstanceEvent";

    /// <summary>
    /// These scan pool keys equal the class names of the scan pool messages, such as
    /// AddScanPoolEvent.
    /// </summary>
    public const string AddScanPool = "AddScanPoolEvent";
    public const string UpdateScanPool = "UpdateScanPoolEvent";
    public const string DeleteScanPool = "DeleteScanPoolEvent";
    public const string GetSingleScanPool = "GetSingleScanPoolEvent";
    public const string GetMultipleScanPools = "GetMultipleScanPoolsEvent";

    /// <summary>
    /// The scan group in Options lists UpdateScan before GetScan; dictionary order has no effect on
    /// lookups.
    /// </summary>
    public const string StartScan = "StartScanEvent";
    public const string StopScan = "StopScanEvent";
    public const string GetScan = "GetScanEvent";
    public const string UpdateScan = "UpdateScanEvent";
    
    /// <summary>
    /// The C# names say ScanConfiguration while the key strings say Workflow; for example,
    /// AddScanConfiguration is "AddWorkflowEvent" and maps to "add_workflow_queue".
    /// </summary>
    public const string AddScanConfiguration = "AddWorkflowEvent";
    public const string UpdateScanConfiguration = "UpdateWorkflowEvent";
    public const string DeleteScanConfiguration = "DeleteWorkflowEvent";
    public const string GetSingleScanConfiguration = "GetSingleWorkflowEvent";
    public const string GetMultipleScanConfiguration = "GetMultipleWorkflowsEvent";

    /// <summary>
    /// These keys match the class names of the scheduled scan messages; their queues read
    /// "scan_schedule" while their routing keys read "scheduled_scan".
    /// </summary>
    public const string CreateScheduledScan = "CreateScheduledScanEvent";
    public const string DeleteScheduledScan = "DeleteScheduledScanEvent";

    /// <summary>
    /// These real-time protection keys share the scan exchange with StartScan, StopScan, GetScan
    /// and UpdateScan.
    /// </summary>
    public const string CreateRtpScan = "CreateRtpScanEvent";
    public const string ConfigureRtpScan = "ConfigureRtpScanEvent";

    /// <summary>
    /// Unknown keys throw KeyNotFoundException; for example, GetSingleScanPool yields queue
    /// "get_scan_pool_queue", exchange "scan_pool", type "direct" and routing key "get_scan_pool".
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    private static EventBusOptions GetDirectEventBusOptions(
        string queueName,
        string exchange,
        string routingKey)
    {
        // Puts the literal "direct" as the third argument, between exchange and routing key, as
        // the other event maps do.
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// Filled by collection-initializer Add calls, so a repeated key throws during type
    /// initialization and every later GetOptions call then fails. Each routing key is its queue
    /// name without "_queue", except in the two scheduled scan entries. Single and multiple query
    /// queues differ only by a trailing s, such as get_scan_pool_queue and get_scan_pools_queue.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        // Scan Instance events
        {
            WorkflowManagerEvents.AddScanInstance,
            GetDirectEventBusOptions("add_scan_instance_queue", ScanInstanceExchange, "add_scan_instance")
        },
        {
            WorkflowManagerEvents.UpdateScanInstance,
            GetDirectEventBusOptions("update_scan_instance_queue", ScanInstanceExchange, "update_scan_instance")
        },
        {
            WorkflowManagerEvents.DeleteScanInstance,
            GetDirectEventBusOptions("delete_scan_instance_queue", ScanInstanceExchange, "delete_scan_instance")
        },
        {
            WorkflowManagerEvents.GetSingleScanInstance,
            GetDirectEventBusOptions("get_scan_instance_queue", ScanInstanceExchange, "get_scan_instance")
        },
        {
            WorkflowManagerEvents.GetMultipleScanInstances,
            GetDirectEventBusOptions("get_scan_instances_queue", ScanInstanceExchange, "get_scan_instances")
        },
        // Scan Pool events
        {
            WorkflowManagerEvents.AddScanPool,
            GetDirectEventBusOptions("add_scan_pool_queue", ScanPoolExchange, "add_scan_pool")
        },
        {
            WorkflowManagerEvents.UpdateScanPool,
            GetDirectEventBusOptions("update_scan_pool_queue", ScanPoolExchange, "update_scan_pool")
        },
        {
            WorkflowManagerEvents.DeleteScanPool,
            GetDirectEventBusOptions("delete_scan_pool_queue", ScanPoolExchange, "delete_scan_pool")
        },
        {
            WorkflowManagerEvents.GetSingleScanPool,
            GetDirectEventBusOptions("get_scan_pool_queue", ScanPoolExchange, "get_scan_pool")
        },
        {
            WorkflowManagerEvents.GetMultipleScanPools,
            GetDirectEventBusOptions("get_scan_pools_queue", ScanPoolExchange, "get_scan_pools")
        },
        // Scan events
        {
            WorkflowManagerEvents.StartScan,
            GetDirectEventBusOptions("start_scan_queue", ScanExchange, "start_scan")
        },
        {
            WorkflowManagerEvents.StopScan,
            GetDirectEventBusOptions("stop_scan_queue", ScanExchange, "stop_scan")
        },
        {
            WorkflowManagerEvents.UpdateScan,
            GetDirectEventBusOptions("update_scan_queue", ScanExchange, "update_scan")
        },
        {
            WorkflowManagerEvents.GetScan,
            GetDirectEventBusOptions("get_scan_queue", ScanExchange, "get_scan")
        },
        //Scan Configuration events
        {
            WorkflowManagerEvents.AddScanConfiguration,
            GetDirectEventBusOptions("add_workflow_queue", MdssWorkflowExchange, "add_workflow")
        },
        {
            WorkflowManagerEvents.UpdateScanConfiguration,
            GetDirectEventBusOptions("update_workflow_queue", MdssWorkflowExchange, "update_workflow")
        },
        {
            WorkflowManagerEvents.DeleteScanConfiguration,
            GetDirectEventBusOptions("delete_workflow_queue", MdssWorkflowExchange, "delete_workflow")
        },
        {
            WorkflowManagerEvents.GetSingleScanConfiguration,
            GetDirectEventBusOptions("get_workflow_queue", MdssWorkflowExchange, "get_workflow")
        },
        {
            WorkflowManagerEvents.GetMultipleScanConfiguration,
            GetDirectEventBusOptions("get_workflows_queue", MdssWorkflowExchange, "get_workflows")
        },
        // Scheduled Scan events
        {
            WorkflowManagerEvents.CreateScheduledScan,
            GetDirectEventBusOptions("create_scan_schedule_queue", ScanScheduleExchange, "create_scheduled_scan")
        },
        {
            WorkflowManagerEvents.DeleteScheduledScan,
            GetDirectEventBusOptions("delete_scan_schedule_queue", ScanScheduleExchange, "delete_scheduled_scan")
        },
        // Real-time Protection events
        {
            WorkflowManagerEvents.CreateRtpScan,
            GetDirectEventBusOptions("create_rtp_scan_queue", ScanExchange, "create_rtp_scan")
        },
        {
            WorkflowManagerEvents.ConfigureRtpScan,
            GetDirectEventBusOptions("configure_rtp_scan_queue", ScanExchange, "configure_rtp_scan")
        }
    };
}
