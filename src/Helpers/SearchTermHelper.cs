/*
 * Cleans a search term by dropping control characters and double quotes and then trimming; input
 * that is blank, or becomes empty, e.g. "\t\"\"", returns null.
 */
namespace Jalridex.Mddso.Api.Helpers;

internal static class SearchTermHelper
{
    public static string? Sanitize(string? search)
    {
        if (string.IsNullOrWhiteSpace(search))
        {
            return null;
        }

        string sanitized = new(search
            .Where(character => !char.IsControl(character) && character is not '"')
            .ToArray());

        sanitized = sanitized.Trim();

        return sanitized.Length == 0
            ? null
            : sanitized;
    }
}
