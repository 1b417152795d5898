// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// An external log sink as the REST API shows it.
/// </summary>
[Serializable]
public sealed class ExternalLoggerConfigDto
{
    public string? Id { get; set; }
    public bool IsEnabled { get; set; }
    public ExternalLoggerType? LoggerType { get; set; }
    public ExternalLoggerConnectionSettingsDto? ConnectionSettings { get; set; }
}
