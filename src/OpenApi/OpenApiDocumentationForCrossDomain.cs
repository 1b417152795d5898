/*
 * Holds constant title and summary texts for cross-domain transfer endpoints: receiving a framed
 * file stream, global lowside and highside settings, per-storage lowside and highside
 * configurations, logs, notifications, and starting a copy. Lowside and highside texts mirror each
 * other for get, set, disable, add, update and delete, but the highside lookup names a storage
 * configuration and only lowside has a notification-receiving summary.
 */
namespace Jalridex.Mddso.Api.OpenApi;

internal static class OpenApiDocumentationForCrossDomain
{
    public const string CrossDomainControllerTitle = "Manage Cross Domain transfers";

    /// <summary>
    /// States the wire format clients follow: the whole file as one framed binary stream, with the
    /// manifest carried in headers rather than the body.
    /// </summary>
    public const string ReceiveFileStreamSummary =
        "Receive a full file as a single framed binary stream with manifest in headers";

    public const string GetGlobalLowsideConfigSummary = "Get global lowside configuration";

    public const string SetGlobalLowsideConfigSummary = "Set global lowside configuration";

    public const string DisableGlobalLowsideConfigSummary = "Disable global lowside configuration";

    public const string GetGlobalHighsideConfigSummary = "Get global highside configuration";

    public const string SetGlobalHighsideConfigSummary = "Set global highside configuration";

    public const string DisableGlobalHighsideConfigSummary = "Disable global highside configuration";

    public const string GetLogsSummary = "Get cross-domain operation logs";

    public const string GetNotificationsSummary = "Get all cross-domain notifications";

    /// <summary>
    /// Has no highside counterpart in this class; notifications are received only for lowside
    /// configuration changes.
    /// </summary>
    public const string ReceiveLowsideConfigurationNotificationSummary =
        "Receive a lowside configuration change notification";

    public const string DeleteNotificationSummary = "Delete a cross-domain notification by ID";

    public const string GetLowsideSummary = "Get a lowside configuration by storage ID";

    public const string AddLowsideSummary = "Add a lowside configuration";

    public const string UpdateLowsideSummary = "Update a lowside configuration by ID";

    public const string DeleteLowsideSummary = "Delete a lowside configuration by ID";

    /// <summary>
    /// Describes the same kind of storage-ID lookup as GetLowsideSummary, but under a different
    /// member naming pattern, so the two are not found by searching one name.
    /// </summary>
    public const string GetHighsideStorageConfigSummary = "Get a highside storage configuration by storage ID";

    public const string AddHighsideSummary = "Add a highside configuration";

    public const string UpdateHighsideSummary = "Update a highside configuration by ID";

    public const string DeleteHighsideSummary = "Delete a highside configuration by ID";

    /// <summary>
    /// The direction is fixed in the text: lowside storage is the source and highside storage the
    /// target.
    /// </summary>
    public const string StartCopySummary = "Initiate a file copy from a lowside storage to highside storage";
}
