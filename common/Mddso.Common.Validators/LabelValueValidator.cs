using System.Globalization;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Validators;

/// <summary>
/// Checks a package label value against the value type of its global label key
/// ("Text", "Date" or "Dropdown", matched ignoring case).
/// </summary>
public static class LabelValueValidator
{
    /// <summary>
    /// Text takes any value; Date takes a date or date-time in invariant (ISO 8601) form; Dropdown takes
    /// one of the key's options, exactly. A key with no or another value type puts no rule on the value.
    /// Returns whether the value is valid and, when not, why.
    /// </summary>
    public static (bool IsValid, string? Error) ValidateValueByType(string? value, GlobalLabelKey globalLabelKey)
    {
        ArgumentNullException.ThrowIfNull(globalLabelKey);
        var valueType = globalLabelKey.ValueType?.Trim();

        if (string.Equals(valueType, "Date", StringComparison.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(value))
                return (false, "A date value is required.");
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _)
                ? (true, null)
                : (false, $"'{value}' is not a valid date; use the form yyyy-MM-dd.");
        }

        if (string.Equals(valueType, "Dropdown", StringComparison.OrdinalIgnoreCase))
        {
            var options = globalLabelKey.Options ?? [];
            if (value is not null && options.Contains(value, StringComparer.Ordinal))
                return (true, null);
            return (false, options.Count == 0
                ? $"Label key '{globalLabelKey.Name}' offers no options."
                : $"Value must be one of: {string.Join(", ", options)}.");
        }

        return (true, null);
    }
}
