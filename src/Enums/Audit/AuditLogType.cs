namespace Jalridex.Mddso.Api.Enums.Audit;

/// <summary>
/// Type of audit log. Indicates the origin of the log. If new logs are added, or the order is changed here,
/// update the list in the audit attribute.
/// </summary>
[Serializable]
public enum AuditLogType
{
    // General discovery and scan logs
    FileDiscovered,
    /// <summary>
    /// Members before ProcessStarted take implicit values counting up from zero, so inserting one
    /// here shifts every later value in this group.
    /// </summary>
    FileScanned,
    FileDiscoveryFailed,

    // Process logs
    ProcessStarted = 100,
    /// <summary>
    /// Values in each group count up from the explicit number on the group's first member, so
    /// adding or reordering members changes stored values.
    /// </summary>
    ProcessCompleted,
    ProcessCancelled,
    ProcessFailed,

    // Service logs
    ServiceAdded = 300,
    ServiceUpdated,
    ServiceRemoved,

    // User logs
    LoggedIn = 600,
    LoggedOut,
    UserCreated,
    UserRegistered,
    UserRoleUpdated,
    UserUpdated,
    UserRemoved,

    // Scan instance logs
    ScanInstanceAdd = 700,
    ScanInstanceUpdate,
    ScanInstanceDelete,
    ScanInstanceImport,
    /// <summary>
    /// Scan pool values restart at 750, leaving room for up to 50 scan instance entries above 700
    /// before the two groups collide.
    /// </summary>
    ScanPoolAdd = 750,
    ScanPoolUpdate,
    ScanPoolDelete,
    ScanPoolImport,

    // License logs
    OnlineLicenseActivated = 800,
    OfflineLicenseActivated,
    LicenseDeactivated,

    //Configuration
    ConfigurationImported = 900,
    ConfigurationExported,

    // Notification logs
    Notifications = 950,
    /// <summary>
    /// Smtp is pinned to 975 apart from Notifications at 950, so new notification entries can use
    /// 951 to 974.
    /// </summary>
    Smtp = 975,

    //External Logger logs
    ExternalLoggerAdd = 1000,
    ExternalLoggerUpdate = 1001,
    ExternalLoggerDelete = 1002,

    // Data retention
    DataRetention = 1100,

    // API key logs
    ApiKeyAdd = 1200,
    ApiKeyUpdate = 1201,
    ApiKeyDelete = 1202,
    
    // Scan configuration logs
    ScanConfigurationAdd = 1400,
    ScanConfigurationUpdate = 1401,
    ScanConfigurationDelete = 1402,
    ScanConfigurationSetDefault = 1403,
    ScanConfigurationImport = 1404,

    //Cross-Domain logs
    ScanAdd = 1500,
    ScanUpdate = 1501,
    ScanDelete = 1502,

    // Other logs
    Other = 50000
}
