// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Where and how to send syslog messages over UDP.
/// </summary>
[Serializable]
public sealed class SyslogUdpConnectionSettingsDto : ExternalLoggerConnectionSettingsDto
{
    public string? ServerAddress { get; set; }
    public int Port { get; set; }
    public SyslogFacilityDto Facility { get; set; }
    public SyslogOutputFormatDto Format { get; set; }
}
