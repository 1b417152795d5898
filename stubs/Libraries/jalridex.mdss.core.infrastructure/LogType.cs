// Stand-in for the maker's jalridex.mdss.core.infrastructure.LogType (minimal version written by data1;
// the owner of this namespace may replace it). Kind of an audit-log entry; the numbers are stored in
// the audit table, so existing values must not change.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of an audit-log entry.
/// </summary>
public enum LogType
{
    Other = 0,
    Msg = 7,
    MessageThisLevelIsWhenPublished = 8,
    Authentication = 1,
    Logout = 2,
    Create_User = 3,
    Update_User = 4,
    Delete_User = 5,
    UpdateCurrentUserPassword = 6,
    ApiKeyAdded = 10,
    ApiKeyUpdated = 11,
    ApiKeyDeleted = 12,
    SMTP_SERVERS = 20,
    JIRA_CONNECTION = 21,
    TeamsConnectionDeleted = 22,
    CONNECTION_DELETE = 23,
    TELEMETRY_SETTINGS_UPDATED = 30,
    TELEMETRY_COLLECTOR_ADDED = 31,
    TELEMETRY_COLLECTOR_REMOVED = 32,
    ExternalLoggerAdded = 40,
    ExternalLoggerModified = 41,
    ExternalLoggerRemoved = 42,
    Scan = 50,
    ScanDelete = 51,
    ScanScheduled = 52,
    ScanConfigurationDelete = 53,
    REAL_TIME_PROTECTION = 54,
    LicenseActivationWeb = 60,
    LicenseActivationForm = 61,
    LicenseDeactivation = 62
}
