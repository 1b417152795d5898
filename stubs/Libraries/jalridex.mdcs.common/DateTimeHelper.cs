// Stand-in for the maker's shared common library (jalridex.mdcs.common): REST, JSON and MediatR response helpers.
namespace jalridex.mdcs.common;

/// <summary>
/// Date conversions.
/// </summary>
public static class DateTimeHelper
{
    /// <summary>
    /// Converts Unix milliseconds to a UTC <see cref="DateTime"/> (0 is the Unix epoch).
    /// </summary>
    public static DateTime FromUnixTimeMilliseconds(long milliseconds) =>
        DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
}
