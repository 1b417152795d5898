namespace Mddso.Common.Helpers.Packages;

/// <summary>
/// Label keys reserved by the platform: the names of the package attributes it fills itself from
/// scans. A custom label (or global label key) by one of these names would shadow the attribute, so
/// such keys are neither deleted nor updated through the label endpoints.
/// </summary>
public static class SystemLabelKeysHelper
{
    private static readonly HashSet<string> SystemDefinedKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "Ecosystem",
        "Supplier",
        "License",
        "Vulnerabilities",
        "Archive",
        "Executable",
        "Structured",
        "UpToDate",
        "UpdateFrequency",
    };

    /// <summary>True when <paramref name="key"/> names a system-defined label (ignoring case and surrounding whitespace).</summary>
    public static bool IsSystemDefinedKey(string? key) =>
        !string.IsNullOrWhiteSpace(key) && SystemDefinedKeys.Contains(key.Trim());
}
