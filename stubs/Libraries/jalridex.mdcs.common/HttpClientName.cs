// Stand-in for the maker's shared common library (jalridex.mdcs.common): REST, JSON and MediatR response helpers.
namespace jalridex.mdcs.common;

/// <summary>
/// Names of the HttpClient registrations (<c>services.AddHttpClient(HttpClientName.BasicClient)</c>).
/// </summary>
public static class HttpClientName
{
    /// <summary>
    /// A plain client without extra handlers.
    /// </summary>
    public const string BasicClient = "BasicClient";
}
