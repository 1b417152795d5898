// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of external log sink, as the REST API names it.
/// </summary>
[Serializable]
public enum ExternalLoggerTypeDto
{
    SyslogUdp = 0,
    Kafka = 1
}
