using System;
using System.IO;
using System.Linq;

namespace Jalridex.Mddso.Api.Helpers;

/// <summary>
/// The static constructor fills InvalidFileNameChars and PathComparison before any member of this
/// class runs.
/// </summary>
public static class FileNameHelper
{
    private const string FallbackFilename = "export";
    private static readonly char[] InvalidFileNameChars;
    private static readonly StringComparison PathComparison;

    public const int MaxUploadedFileNameLength = 255;

    /// <summary>
    /// Sanitizes a filename by removing invalid characters and controlling length.
    /// Only removes characters explicitly not supported in file names.
    /// </summary>
    /// <param name="unsanitizedName">The original filename to sanitize.</param>
    /// <param name="maxLength">Maximum length for the resulting filename (default: 25).</param>
    /// <returns>A sanitized filename safe for filesystem operations.</returns>
    public static string SanitizeFilename(string unsanitizedName, int maxLength = 25)
    {
        if (string.IsNullOrWhiteSpace(unsanitizedName))
        {
            return FallbackFilename;
        }

        // Remove invalid filename characters
        string sanitized = string.Concat(unsanitizedName.Split(InvalidFileNameChars, StringSplitOptions.RemoveEmptyEntries));

        // Trim whitespace
        sanitized = sanitized.Trim();

        // Trim periods from start and end
        sanitized = sanitized.Trim('.');

        // Input made only of invalid characters, spaces or periods ends up empty here and falls
        // back to "export".
        if (string.IsNullOrWhiteSpace(sanitized))
        {
            return FallbackFilename;
        }

        // Truncate to max length, leaving room for an ellipsis
        if (sanitized.Length > maxLength)
        {
            // Example: maxLength 25 keeps 22 characters plus "...", 25 in total. If maxLength is
            // below 3, the result is just "...".
            int truncateLength = Math.Max(0, maxLength - 3);
            sanitized = sanitized.Substring(0, truncateLength) + "...";
        }

        return sanitized;
    }

    public static string GetSanitizedExportFilename(string unsanitizedFilename, string format)
    {
        var filename = SanitizeFilename(unsanitizedFilename);

        // Uses local time. Underscores stand in for colons, which InvalidFileNameChars would
        // reject. The format argument is appended without sanitizing.
        return $"{filename}-{DateTime.Now:yyyy_MM_dd HH_mm_ss}.{format}";
    }

    /// <summary>
    /// Sanitizes an uploaded file name by validating basic constraints and removing dangerous characters.
    /// </summary>
    /// <param name="unsanitizedName">The original uploaded file name.</param>
    /// <returns>A sanitized uploaded file name or an empty string if validation fails.</returns>
    public static string SanitizeUploadedFileName(string unsanitizedName)
    {
        // Unlike SanitizeFilename, every rejection here returns string.Empty rather than a
        // fallback name, so callers must check for empty.
        if (string.IsNullOrWhiteSpace(unsanitizedName))
        {
            return string.Empty;
        }

        var candidate = unsanitizedName.Trim();

        if (candidate.Length > MaxUploadedFileNameLength || candidate.Length == 0)
        {
            return string.Empty;
        }

        // already-encoded input is rejected
        if (!Uri.UnescapeDataString(candidate).Equals(candidate, StringComparison.Ordinal))
        {
            // For example, "a%20b" unescapes to "a b", differs from the input and is rejected.
            return string.Empty;
        }

        if (candidate == "." || candidate == "..")
        {
            return string.Empty;
        }

        // The set includes '/' and '\\', so any name containing a path separator is rejected
        // rather than cut down.
        if (candidate.IndexOfAny(InvalidFileNameChars) >= 0)
        {
            return string.Empty;
        }

        if (candidate.Any(char.IsControl))
        {
            return string.Empty;
        }

        return candidate;
    }

    /// <summary>
    /// Returns <see langword="true"/> when <paramref name="candidatePath"/>
    /// resolves to a location strictly inside <paramref name="targetDirectory"/>
    /// (path-traversal guard).
    /// </summary>
    public static bool IsPathInsideDirectory(string candidatePath, string targetDirectory)
    {
        if (string.IsNullOrWhiteSpace(candidatePath) || string.IsNullOrWhiteSpace(targetDirectory))
        {
            return false;
        }

        // GetFullPath resolves ".." segments and relative paths against the current directory. For
        // example, "/srv/out/../x" becomes "/srv/x" and is outside "/srv/out".
        string fullCandidatePath = Path.GetFullPath(candidatePath);
        string fullTargetDirectory = Path.GetFullPath(targetDirectory);

        // The trailing separator stops "/srv/out-other" from matching the prefix "/srv/out".
        if (!fullTargetDirectory.EndsWith(Path.DirectorySeparatorChar))
        {
            fullTargetDirectory += Path.DirectorySeparatorChar;
        }

        bool isSubpath = fullCandidatePath.StartsWith(fullTargetDirectory, PathComparison);
        // The length check excludes the directory itself, so only paths strictly inside it count.
        return isSubpath && fullCandidatePath.Length > fullTargetDirectory.Length;
    }

    static FileNameHelper()
    {
        // Keep filesystem-invalid chars plus a small, explicit URI/control-like set.
        InvalidFileNameChars = [.. Path.GetInvalidFileNameChars(), '<', '>', ':', '"', '/', '\\', '|', '?', '*'];

        // Case-insensitive matching on every OS other than Linux, macOS included.
        PathComparison = OperatingSystem.IsLinux()
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;
    }
}
