/*
 * Despite the class name, these are fixed English const strings with no lookup by culture.
 */
namespace Jalridex.Mddso.Api.Constants;

public static class LocalizedMessages
{
    /// <summary>
    /// Status texts for real-time scanning: successful start, resume and stop, plus refusals when
    /// the scan is already active, the workflow is missing or of the wrong type, the storage is
    /// missing or of an unsupported type, or a start or restart fails.
    /// </summary>
    public static class EventTriggeredMessages
    {
        public const string RealTimeScanNotActivated = "Real-time scan not activated for storage and repository";
        public const string RealTimeNotEnabledForStorage = "Real-time scan not activated for this storage";
        public const string EventScanStarted = "Real-time scan started successfully";
        public const string RealTimeScanResumed = "Real-time scan resumed successfully";
        public const string RealTimeScanStopped = "Real-time scan is stopped for this repository";
        public const string WorkflowNotFound = "Workflow provided not found";
        public const string InvalidWorkflowType = "Real Time Protection not enabled for this workflow type";
        public const string RealTimeAlreadyActivated = "Real-time scan already activated for this storage and repository";
        public const string CouldNotRestartScan = "Real-time scan could not be restarted.";
        public const string CouldNotStartScan = "Real-time scan could not be started.";
        public const string StorageNotFound = "Couldn't enable real-time protection : storage not found";
        public const string StorageTypeIsInvalid = "Can't enable real-time protection for this type of storage";
    }
}
