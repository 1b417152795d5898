// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Conditions for retrieving audit entries. Every condition that is set must hold; enum
/// conditions carry the enum's number as text (e.g. "3").
/// </summary>
[Serializable]
public class AuditLogFilter
{
    public string? LogType { get; set; }
    public string? CategoryType { get; set; }
    public string? LogLevel { get; set; }
    public string? SearchText { get; set; }

    public AuditLogFilter AddLogTypeFilter(string logType)
    {
        LogType = logType;
        return this;
    }

    public AuditLogFilter AddCategoryTypeFilter(string categoryType)
    {
        CategoryType = categoryType;
        return this;
    }

    public AuditLogFilter AddLogLevelFilter(string logLevel)
    {
        LogLevel = logLevel;
        return this;
    }

    public AuditLogFilter AddSearchTextFilter(string searchText)
    {
        SearchText = searchText;
        return this;
    }
}
