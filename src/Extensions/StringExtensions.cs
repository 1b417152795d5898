/*
 * Normalizes a URL to lowercase ending in '/', so "Host/Api" becomes "host/api/". Null or blank
 * input gives an empty string.
 */
namespace Jalridex.Mddso.Api.Extensions;

internal static class StringExtensions
{
    internal static string NormalizeUrl(this string url) =>
        string.IsNullOrWhiteSpace(url) ? string.Empty : url.SetTrailingSlashAndLowercase();

    private static string SetTrailingSlashAndLowercase(this string url) =>
        url.EndsWith('/') ? url.ToLower() : url.ToLower() + '/';
}
