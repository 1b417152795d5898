using Jalridex.Mddso.Api.Enums.Audit;
using jalridex.mdss.core.infrastructure;
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.Dtos.Audit;

/// <summary>
/// Audit filter with search parameters for paginated logs endpoint.
/// </summary>
[Serializable]
public sealed record AuditFilterDto
{
    /// <summary>
    /// Stored as strings to match Start and Count, which hold digit-only text.
    /// </summary>
    private const string MaxPaginationLimit = "10000";
    private const string DefaultStartIndex = "0";
    /// <summary>
    /// The start index by which the pagination is enabled.
    /// </summary>
    [RegularExpression("^[0-9]*$", ErrorMessage = "Characters are not allowed.")]
    public string? Start { get; init; } = DefaultStartIndex;

    /// <summary>
    /// The expected audit count by which the pagination is enabled.
    /// </summary>
    [RegularExpression("^[0-9]*$", ErrorMessage = "Characters are not allowed.")]
    public string? Count { get; init; } = MaxPaginationLimit;

    /// <summary>
    /// List of audit log types for which the request is made.
    /// </summary>
    public List<AuditLogType>? LogType { get; init; }

    /// <summary>
    /// Audit log category type for which the request is made.
    /// </summary>
    public AuditCategoryType? CategoryType { get; init; }

    /// <summary>
    /// Audit log level for which the request is made.
    /// </summary>
    public AuditLogLevel? LogLevel { get; init; }

    /// <summary>
    /// Search text for which the request is made.
    /// </summary>
    public string? Search { get; init; }

    /// <summary>
    /// Converts this DTO to a list of AuditLogFilter objects
    /// </summary>
    public List<AuditLogFilter> ToAuditLogFilters()
    {
        // One filter is built per requested log type. With no types, a single null entry still
        // yields one filter without a type condition, so the result is never empty.
        var logTypes = LogType != null && LogType.Count > 0
            ? LogType.Cast<AuditLogType?>()
            : Enumerable.Empty<AuditLogType?>().Append(null);

        // Category, level and search are copied onto every filter, so types [A, B] with a level
        // give two filters that each hold that level.
        var filterList = logTypes.Select(logType =>
        {
            var filter = new AuditLogFilter();

            // Enum values are passed as their integer in text form, e.g. 3 becomes "3".
            if (logType.HasValue)
                filter.AddLogTypeFilter(((int)logType.Value).ToString());

            if (CategoryType.HasValue)
                filter.AddCategoryTypeFilter(((int)CategoryType.Value).ToString());

            if (LogLevel.HasValue)
                filter.AddLogLevelFilter(((int)LogLevel.Value).ToString());

            if (!string.IsNullOrWhiteSpace(Search))
                filter.AddSearchTextFilter(Search);

            return filter;
        });

        // ToList runs the lazy Select once, so callers get fixed filter instances.
        return filterList.ToList();
    }
}
