// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Syslog facility as the REST API names it; the numbers are the RFC 5424 facility codes.
/// </summary>
[Serializable]
public enum SyslogFacilityDto
{
    Kernel = 0,
    User = 1,
    Mail = 2,
    Daemons = 3,
    Auth = 4,
    SyslogLibraryInternal = 5,
    LinePrinter = 6,
    News = 7,
    Uucp = 8,
    Clock = 9,
    Security2 = 10,
    FtpDaemon = 11,
    Ntp = 12,
    LogAudit = 13,
    LogAlert = 14,
    ClockDaemon = 15,
    Local0 = 16,
    Local1 = 17,
    Local2 = 18,
    Local3 = 19,
    Local4 = 20,
    Local5 = 21,
    Local6 = 22,
    Local7 = 23
}
