namespace Mddso.Core.Common;

/// <summary>
/// Settings of the core (scan) features, read from the environment with defaults.
/// </summary>
public static class CoreEnvironmentVariables
{
    public const string IncludeDirectScansInViewsName = "INCLUDE_DIRECT_SCANS_IN_VIEWS";

    public const bool DefaultIncludeDirectScansInViews = true;

    /// <summary>
    /// Whether scan and job listings show direct-file (uploaded) scans
    /// (INCLUDE_DIRECT_SCANS_IN_VIEWS, "true"/"false"; unset or unparsable gives true).
    /// </summary>
    public static bool IncludeDirectScansInViews =>
        bool.TryParse(Environment.GetEnvironmentVariable(IncludeDirectScansInViewsName), out var include)
            ? include
            : DefaultIncludeDirectScansInViews;
}
