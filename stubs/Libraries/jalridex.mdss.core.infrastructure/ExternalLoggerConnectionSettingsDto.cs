// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Connection settings of an external log sink; one derived class per sink kind.
/// </summary>
[Serializable]
[JsonDerivedType(typeof(SyslogUdpConnectionSettingsDto))]
public abstract class ExternalLoggerConnectionSettingsDto
{
}
