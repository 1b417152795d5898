// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Syslog message format as the REST API names it.
/// </summary>
[Serializable]
public enum SyslogOutputFormatDto
{
    Rfc3164 = 0
}
