// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Level of an audit entry. The numbers match Microsoft.Extensions.Logging.LogLevel
/// (Trace..Critical), which the audit logger stores.
/// </summary>
public enum AuditLogLevel
{
    Verbose = 0,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Fatal = 5
}
